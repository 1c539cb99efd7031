/*
 * Shows a full-screen fallback interstitial, picking ads in rotation from a list and animating
 * each one in and out with one of three randomly chosen DOTween animation pairs. interstitialFn is
 * the entry point. It ignores calls while a showing is in progress; otherwise it runs
 * startDisplay, whose future completes once the player closes or clicks through. After that the
 * texture is released and the shared isDisplaying flag is cleared, which deactivates the view. The
 * view's starting background scale and alpha values are captured once at construction and restored
 * before each showing, so a previous exit animation's leftover state does not carry over.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.FallbackAds.scriptable_objects;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.dispose;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Extensions.IListExts;
using static com.beltelor.LORVARELLib.Extensions.ColorExts;

namespace com.beltelor.ObroVia.FallbackAds.controllers {
  public class FallbackInterstitialAdsController {
    delegate Sequence TimedSequence(float time);

    /// <summary>
    /// Shared flag that blocks overlapping showings; the subscription in the constructor hides the
    /// view whenever it turns false.
    /// </summary>
    readonly IRxRef<bool> _isDisplaying = RxRef.a(false);
    public IRxVal<bool> isDisplaying => _isDisplaying;
    
    readonly FallbackInterstitialAdView view;
    readonly LORVARELAnalytics analytics;
    readonly NonEmpty<ImmutableList<FallbackAd>> interstitials;
    readonly Ref<int> lastShownAdIdx;
    readonly Fn<StartToEndAnimation> getRandomAnimation;
    readonly Vector3 initialBackgroundScale;
    readonly float initialBackgroundAlpha, initialInterstitialAlpha;

    com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onExitClick => view.exitButton.onClick;
    public readonly ShowInterstitialFn interstitialFn;

    readonly IDisposableTracker tracker = new DisposableTracker();

    public static Option<FallbackInterstitialAdsController> createFromResources(
      com.beltelor.LORVARELLib.Utilities.ITiming timing, LORVARELAnalytics analytics
    ) => FallbackAdsController.loadAndCreate<FallbackInterstitialAdsController, FallbackInterstitials, FallbackInterstitialAdView>(
      timing, FallbackInterstitials.fallbackAdPaths.runtimeResourcesAssetPath, (view, ads) => 
        new FallbackInterstitialAdsController(view, analytics, ads));
    
    FallbackInterstitialAdsController(
      FallbackInterstitialAdView view, LORVARELAnalytics analytics,
      NonEmpty<ImmutableList<FallbackAd>> interstitials
    ) {
      this.view = view;
      this.analytics = analytics;
      this.interstitials = interstitials;
      // The index is stored in player preferences under a key built from this class name, so the
      // rotation continues across sessions.
      lastShownAdIdx = Utils.createLastShownAdIndexPreference(nameof(FallbackInterstitialAdsController));
      
      // These are read before any animation has run, because the exit animations leave alpha at 0,
      // scale at zero or the background moved, and startDisplay resets them to these values.
      initialBackgroundScale = view.interstitialBackground.transform.localScale;
      initialBackgroundAlpha = view.interstitialBackground.color.a;
      initialInterstitialAlpha = view.image.color.a;

      {
        var animations = new [] {
          new StartToEndAnimation(fadeInInterstitial, fadeOutInterstitial),
          new StartToEndAnimation(scaleOutAndSpinInterstitial, scaleInAndSpinInterstitial),
          new StartToEndAnimation(dropInInterstitial, dropOutInterstitial)
        };
        // The array has three entries, so the randomly picked value is always present.
        getRandomAnimation = () => animations.random().__unsafeGetValue;
      }

      // Returns success even when the call is ignored because a showing is already running.
      interstitialFn = report => {
        if (!isDisplaying.value) {
          _isDisplaying.value = true;
          var future = startDisplay(report);
          future.onComplete(_ => {
            Utils.cleanupView(view);
            _isDisplaying.value = false;
          });
        }
        return AdShowResult.success;
      };

      DConsole.instance.onShow += onDConsoleShow;
      // Removes the console handler again when the tracker is disposed.
      tracker.track(new Subscription(() => {
        if (Log.d.isDebug()) Log.d.debug($"Unsubscribing from handlers: {this}");
        DConsole.instance.onShow -= onDConsoleShow;
      }));

      _isDisplaying.subscribe(tracker, displaying => {
        if (!displaying) view.gameObject.SetActive(false);
      });
    }

    /// <summary>
    /// The returned future completes when the close animation finishes, or right away if the ad
    /// texture fails to load.
    /// </summary>
    Future<Unit> startDisplay(ReportAdEvents report) => Future<Unit>.async((p, f) => {
      var ad = Utils.nextAd(interstitials, lastShownAdIdx);
      var future = ad.load();
      // On load failure the display finishes immediately, which triggers the cleanup in
      // interstitialFn; on success the new texture replaces the old one, unloading it first.
      future.onComplete(either => either.voidFold(
        err => p.tryComplete(F.unit),
        texture => Utils.updateViewTexture(view, texture)
      ));
      // Shown is reported straight away and does not wait for the texture to load.
      report(AdEvent.Shown);
      analytics.report(new AE_LORVARELAds_FallbackInterstitial(
        AE_LORVARELAds_FallbackInterstitial.Kind.Shown, ad.appIdentifier
      ));

      view.gameObject.SetActive(true);
      view.canvas.gameObject.SetActive(true);
      // The image stays hidden until the animation's OnStart, so it does not appear before the
      // animation begins.
      view.image.gameObject.SetActive(false);
      view.interstitialBackground.color = view.interstitialBackground.color.withAlpha(initialBackgroundAlpha);
      view.image.color = view.image.color.withAlpha(initialInterstitialAlpha);
      view.interstitialBackground.transform.localScale = initialBackgroundScale;
      
      // Download clicks are ignored until the appear animation has completed, and again once
      // closing has started.
      var downloadButtonEnabled = false;
      var animation = getRandomAnimation();
      animation.start(view.interstitialAppearIn.seconds).
        OnStart(() => {
          view.exitButton.gameObject.SetActive(false);
          view.image.gameObject.SetActive(true);
        }).
        OnComplete(() => {
          downloadButtonEnabled = true;
          view.exitButton.gameObject.SetActive(true);
          // The exit button grows from zero to its own scale, but only after waiting
          // interstitialShowFor seconds.
          scaleOutTween(view.exitButton.transform, 0.3f).
            SetDelay(view.interstitialShowFor.seconds).
            Play();
        }).
        Play();

      // Holds this showing's button subscriptions; it is disposed both on close and when the
      // future completes (including on load failure), so clicks never reach a finished showing.
      var localTracker = new DisposableTracker();
      f.onComplete(_ => localTracker.Dispose());
      onExitClick.subscribe(
        localTracker, _ => {
          report(AdEvent.Closed);
          close();
        }
      );
      view.downloadGameButton.onClick.subscribe(
        localTracker, _ => {
          if (!downloadButtonEnabled) return;
          analytics.report(new AE_LORVARELAds_FallbackInterstitial(
            AE_LORVARELAds_FallbackInterstitial.Kind.Clicked, ad.appIdentifier
          ));
          report(AdEvent.Clicked);
          Utils.openUrl(ad, FallbackAdType.Interstitial);
          close();
        }
      );
      
      // Subscriptions are dropped first so further clicks during the closing animation do nothing;
      // the future completes only after the exit animation ends.
      void close() {
        localTracker.Dispose();
        view.exitButton.gameObject.SetActive(false);
        downloadButtonEnabled = false;
        animation.end(view.interstitialCloseIn.seconds).OnComplete(() => {
          p.complete(F.unit);
        }).Play();
      }
    });
    
    void onDConsoleShow(DConsole dc) {
      // Adds a debug console action that shows an interstitial with a report callback that
      // discards every event.
      dc.registrarFor("FallbackAdView").
        register("Display fallback interstitial", () => interstitialFn(_ => { }));
    }

    /// <summary>
    /// From() animates from zero up to the current scale; Pause stops the tween from playing by
    /// itself so it can be placed in a sequence.
    /// </summary>
    static Tween scaleOutTween(Transform transform, float scaleOutTime) =>
      transform.DOScale(Vector3.zero, scaleOutTime).From().Pause();

    static Tween scaleInTween(Transform transform, float scaleInTime) =>
      transform.DOScale(Vector3.zero, scaleInTime).Pause();

    /// <summary>
    /// Rotates by times full turns around z, e.g. -2 gives -720 degrees; FastBeyond360 lets the
    /// rotation go past one turn.
    /// </summary>
    static Tween spinTween(Transform transform, int times, float spinTime) =>
      transform.DORotate(new Vector3(0f, 0f, times) * 360, spinTime, RotateMode.FastBeyond360).Pause();

    static Tween fadeInTween(RawImage image, float fadeTime) => 
      image.DOFade(0F, fadeTime).From().Pause();

    static Tween fadeOutTween(RawImage image, float fadeTime) => 
      image.DOFade(0F, fadeTime).Pause();
    
    /// <summary>
    /// Starts one rect height above the current position and bounces down to it.
    /// </summary>
    static Tween dropFromAboveScreen(RectTransform transform, float dropTime) {
      var screenHeight = transform.rect.height;
      var currentPosition = transform.position;
      var positionAboveScreen = currentPosition.y + screenHeight;
      return transform.DOMoveY(positionAboveScreen, dropTime).From().SetEase(Ease.OutBounce).Pause();
    }

    static Tween dropBelowScreen(RectTransform transform, float dropTime) {
      var screenHeight = transform.rect.height;
      var currentPosition = transform.position;
      var positionBelowScreen = currentPosition.y - screenHeight;
      // Puts the transform back at its original position once the drop finishes, so the next
      // showing starts in place.
      return transform.DOMoveY(positionBelowScreen, dropTime).SetEase(Ease.InBack)
        .OnComplete(() => transform.position = currentPosition)
        .Pause();
    }

    /// <summary>
    /// Pairs an appear sequence with its matching disappear sequence; both take a duration in
    /// seconds.
    /// </summary>
    struct StartToEndAnimation {
      public readonly TimedSequence start, end;

      public StartToEndAnimation(TimedSequence start, TimedSequence end) {
        this.start = start;
        this.end = end;
      }
    }

    /// <summary>
    /// Grows from zero while spinning two turns, then gives a short punch of one eighth of the
    /// scale.
    /// </summary>
    TimedSequence scaleOutAndSpinInterstitial => time =>
      DOTween.Sequence()
        .Append(scaleOutTween(view.interstitialBackground.transform, time))
        .Join(spinTween(view.interstitialBackground.transform, -2, time))
        .Append(view.interstitialBackground.transform.DOPunchScale(Vector3.one / 8, time, 7, .7f))
        .Pause();

    /// <summary>
    /// Shrinks to zero while spinning two turns the other way.
    /// </summary>
    TimedSequence scaleInAndSpinInterstitial => time =>
      DOTween.Sequence()
        .Append(scaleInTween(view.interstitialBackground.transform, time))
        .Join(spinTween(view.interstitialBackground.transform, 2, time))
        .Pause();

    /// <summary>
    /// Background and image fade in together from alpha 0 to their current alpha.
    /// </summary>
    TimedSequence fadeInInterstitial => time =>
      DOTween.Sequence()
        .Append(view.interstitialBackground.DOFade(0F, time).From())
        .Join(fadeInTween(view.image, time))
        .Pause();

    TimedSequence fadeOutInterstitial => time =>
      DOTween.Sequence()
        .Append(view.interstitialBackground.DOFade(0F, time))
        .Join(fadeOutTween(view.image, time))
        .Pause();

    TimedSequence dropInInterstitial => time =>
      DOTween.Sequence()
        .Append(dropFromAboveScreen(view.interstitialBackground.rectTransform, time))
        .Pause();

    TimedSequence dropOutInterstitial => time =>
      DOTween.Sequence()
        .Append(dropBelowScreen(view.interstitialBackground.rectTransform, time))
        .Pause();
  }
}
