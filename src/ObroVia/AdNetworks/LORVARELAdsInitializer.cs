/*
 * Builds the app-wide ads object and wires it to sound, timer and UI blocking. initialize picks
 * the implementation: the real LorvarelAdsImpl outside the editor, and in the editor either the
 * supplied stub, the logging stub or the real one, depending on a player preference.
 * setupDisablers merges the ads' signals with signals set from debug console actions, then drives
 * game-sound muting, pausing of the ad-aware timer and UI blocking from the merged signals. These
 * subscriptions are tied to ads.tracker. RewardedAdResult and AdFormat_ are small data helpers
 * used with the ads.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>
  /// Pairs the network that showed a rewarded ad with a future that resolves to whether the video
  /// was watched.
  /// </summary>
  public struct RewardedAdResult {
    public readonly AdNetwork network;
    public readonly Future<bool> videoWatched;

    public RewardedAdResult(
      AdNetwork network, Future<bool> videoWatched
    ) {
      this.network = network;
      this.videoWatched = videoWatched;
    }
  }

  public static class AdFormat_ {
    /// <summary>
    /// Rewarded maps to "incentivized", and any unlisted enum value goes to F.matchErr.
    /// </summary>
    public static readonly Str<AdFormat> str = Str.lambda<AdFormat>(f => {
      switch (f) {
        case AdFormat.Banner: return "banner";
        case AdFormat.Interstitial: return "interstitial";
        case AdFormat.Rewarded: return "incentivized";
        default: return F.matchErr<string>("AdFormat", f.ToString());
      }
    });
  }

  public static class LORVARELAdsInitializer {
    /// <summary>
    /// The editor choice is stored as a player preference under this key.
    /// </summary>
    private static readonly PrefVal<bool> runRealLORVARELAdsInEditor = PrefVal.player.boolean("LORVARELAds_runRealLORVARELAdsInEditor");

    public static Option<LORVARELAds> initialize(
      LORVARELConfig configuration,
      LORVARELAnalytics analytics,
      ITiming timing,
      ILog log,
      AdTargetingData targetingData,
      Option<LORVARELAds> editorLorvarelAds = default
    ) {
      if (Application.isEditor) {
        DConsole.instance.onShow +=
          dc => dc.registrarFor("LORVARELAds").registerToggle(
            "runRealLORVARELAdsInEditor", runRealLORVARELAdsInEditor
          );
      }

      using (timing.frameScope("ads")) {
        // Example: in the editor with the preference false and no editorLorvarelAds, the result is
        // a LorvarelAdsLoggerImpl. With the preference true, the real implementation is built just
        // as on a device.
        var lorvarelAds =
          !Application.isEditor ? new LorvarelAdsImpl(configuration, analytics, targetingData, timing)
          : !runRealLORVARELAdsInEditor.value ? editorLorvarelAds.getOrElse(() => new LorvarelAdsLoggerImpl())
          : new LorvarelAdsImpl(configuration, analytics, targetingData, timing);

        setupDisablers(lorvarelAds, log);
        // In the shown paths the result is always Some.
        return F.some(lorvarelAds);
      }
    }

    private static void setupDisablers(LORVARELAds ads, ILog log) {
      // Both refs start false and change only through the console actions below.
      var disableSound = RxRef.a(false);
      var disableUiInput = RxRef.a(AdNetworkSignals.DisableUIInput.False);

      // The third signal, pauseTimer, is a fixed false, so the console cannot pause the timer.
      var dconsoleSignals = new AdNetworkSignals(disableUiInput, disableSound, RxVal.cached(false));
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor("ObroVia");
        foreach (var disable in DConsole.bools) {
          registrar.register($"game sound={!disable}", () => disableSound.value = disable);
        }
        foreach (var uiDisable in EnumUtils.GetValues<AdNetworkSignals.DisableUIInput>()) {
          registrar.register($"disable ui input={uiDisable}", () => disableUiInput.value = uiDisable);
        }
      };

      if (log.isDebug()) log.debug($"DConsole signals: {dconsoleSignals}");
      if (log.isDebug()) log.debug($"Ads signals: {ads.signals}");

      // Merging the two signal sets lets the effects below react to both the ad networks and the
      // console.
      var signals = AdNetworkSignalsExts.fold(new[] { ads.signals, dconsoleSignals });

      ObroVia.disableGameSound(ads.tracker, signals.disableGameSound, log);

      // Pauses or resumes RealTimeButPauseWhenAdIsShowing from the merged pauseTimer value.
      signals.pauseTimer.subscribe(ads.tracker, disable => RealTimeButPauseWhenAdIsShowing.instance.setPaused(disable));
      
      // Maps the disable mode to an Option of BlockUI. It is None when input is not disabled, and
      // when it is, BlockUI gets true only for WithSpinner.
      var disableUiInputRx = signals.disableUiInput.map(
        disableInput => AdNetworkSignalsExts.isDisabled(disableInput).opt(
          new BlockUI(disableInput == AdNetworkSignals.DisableUIInput.WithSpinner)
        )
      );
      ObroVia.disableUIInput(ads.tracker, disableUiInputRx, log);
      // A second console hook that lets the merged sound and UI signals be logged on demand.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor("ObroVia");
        registrar.register("log disableGameSound", () => signals.disableGameSound);
        registrar.register("log disableUiInputRx", () => disableUiInputRx);
      };
    }
  }

  /// <summary>
  /// A stand-alone implementation that only logs. Its show methods return None, it reports the
  /// banner as loaded and every network as initialized, and it exposes empty signals.
  /// </summary>
  public class LorvarelAdsLoggerImpl : LORVARELAds {
    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug("Showing interstitial");
      return F.none<AdNetwork>();
    }

    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug("Showing Incentivized View");
      return Option<RewardedAdResult>.None;
    }

    public bool bannerLoaded => true;

    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      if (Log.d.isDebug()) Log.d.debug("showBanner");
      return Option<AdNetwork>.None;
    }

    public void hideBanner() {
      if (Log.d.isDebug()) Log.d.debug("Hiding banner");
    }

    public bool networkInitialized(AdNetwork network) {
      if (Log.d.isDebug()) Log.d.debug($"Initializing network : {network.name()}");
      return true;
    }

    /// <summary>
    /// The only effect is setting the suicided flag, which the getter then reports.
    /// </summary>
    public void suicide() {
      if (Log.d.isDebug()) Log.d.debug("ADS Suiciding");
      suicided = true;
    }

    public bool suicided { get; private set; }

    public AdNetworkSignals signals => AdNetworkSignals.empty;

    public IDisposableTracker tracker { get; } = new DisposableTracker();

    /// <summary>
    /// Stays false because nothing here ever changes this ref.
    /// </summary>
    public IRxVal<bool> rewardedAdAvailable { get; } = RxRef.a(false);

    public IRxVal<Option<AdNetwork>> bannerShowing { get; } = RxRef.a(Option<AdNetwork>.None);

    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; } = F.none<LazyVal<LorvarelOfferwall>>();
  }
}
