/*
 * Shows rotating fallback banners and exposes show and hide callbacks through bannerShowHideFn.
 * Showing loads the next ad's texture, then activates the canvas and plays an elastic pop-up once
 * that first texture has arrived. It then loads another ad every showNextBannerAfterXSec seconds.
 * Hiding deactivates the canvas, rewinds the pop-up and disposes the repeating timer. The download
 * button opens the URL of whichever ad most recently finished loading.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.FallbackAds.scriptable_objects;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Tween.fun_tween;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.LORVARELLib.Tween.fun_tween.Eases;
using static com.beltelor.LORVARELLib.Tween.fun_tween.Tweener;
using static com.beltelor.LORVARELLib.Tween.fun_tween.TweenManagerExts;

namespace com.beltelor.ObroVia.FallbackAds.controllers {
  public class FallbackBannerAdsController : IDisposable {
    public static Option<FallbackBannerAdsController> createFromResources(ITiming timing) =>
      FallbackAdsController.loadAndCreate<FallbackBannerAdsController, FallbackBanners, FallbackBannerAdView>(
        timing, FallbackBanners.fallbackAdPaths.runtimeResourcesAssetPath,
        (FallbackBannerAdView view, NonEmpty<ImmutableList<FallbackAd>> ads) =>
          new FallbackBannerAdsController(view, ads)
      );

    private readonly DisposableTracker tracker = new DisposableTracker();
    
    private readonly FallbackBannerAdView view;
    private readonly NonEmpty<ImmutableList<FallbackAd>> ads;
    private readonly Ref<int> lastShownAdIdx;
    private readonly DisposableTracker currentlyShownAdTracker = new DisposableTracker();
    private readonly TweenManager popUpAnim;
    
    private Option<FallbackAd> currentAd = Option<FallbackAd>.None;

    public readonly BannerShowHideFns bannerShowHideFn;

    FallbackBannerAdsController(FallbackBannerAdView view, NonEmpty<ImmutableList<FallbackAd>> ads) {
      this.view = view;
      this.ads = ads;
      lastShownAdIdx = Utils.createLastShownAdIndexPreference(nameof(FallbackBannerAdsController));
      
      // Scales the image's parent from zero to full size over 0.9 with an elastic-out ease, and
      // hide rewinds it so the next show pops up again.
      popUpAnim = tweenScale(view.image.transform.parent, Vector3.zero, Vector3.one, elasticOut, 0.9f).@managed();
      
      view.downloadGameButton.onClick.subscribe(tracker, _ => {
        foreach (var ad in currentAd) Utils.openUrl(ad, FallbackAdType.Banner);
      });

      bannerShowHideFn = new BannerShowHideFns(
        () => {
          show();
          return AdShowResult.success;
        },
        hide
      );
    }

    /// <summary>
    /// Hides first so that the timer and canvas are torn down, and only then releases the button
    /// subscription.
    /// </summary>
    public void Dispose() {
      hide();
      tracker.Dispose();
    }

    private void show() {
      
      loadAndSetNext().onSuccess(_ => {
        view.canvas.gameObject.SetActive(true);
        popUpAnim.play();
      });
      
      // currentlyShownAdTracker holds the repeating task, so that hide can dispose it.
      currentlyShownAdTracker.track(ASync.EveryXSeconds(view.showNextBannerAfterXSec, () => {
        loadAndSetNext();
        return true;
      }));
    }
    
    void hide() {
      view.canvas.gameObject.SetActive(false);
      popUpAnim.rewind();
      currentlyShownAdTracker.Dispose();
    }

    private Future<Either<ErrorMsg, Texture>> loadAndSetNext() {
      var ad = Utils.nextAd(ads, lastShownAdIdx);
      var loadFuture = ad.load();
      // currentAd changes only after the texture has loaded, so a click during loading still opens
      // the ad shown before.
      loadFuture.onSuccess(texture => {
        Utils.updateViewTexture(view, texture);
        currentAd = ad.some();
      });

      return loadFuture;
    }
  }
}
