/*
 * Registers Chartboost as an Android ad network. The init callback sets credentials, creates a
 * persistent Chartboost object, attaches logging when enabled, adds debug console actions and
 * routes interstitial events into a FactoryData. The interstitial and rewarded builders receive
 * that data and wrap the static Chartboost calls and events into cache, show and has-ad functions,
 * turning cache outcomes into a CacheResult stream.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;

namespace com.beltelor.ObroVia.AdNetworks {
  // Implementation of Chartboost Ad Network in the Provider.
  class ChartboostAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Carries state from init to the interstitial builder: init routes click, close and display
    /// events into it, and each show subscribes its report to it.
    /// </summary>
    public class FactoryData {
      public readonly SingleSubscriberAdEventListeners interstitial = new SingleSubscriberAdEventListeners();
    }

    const AdNetwork NETWORK = AdNetwork.Chartboost;

    /// <summary>
    /// Adapts the string logger to Chartboost's two-argument events; location Default with error
    /// NoAdFound logs "Default: NoAdFound".
    /// </summary>
    static Action<ChartboostSDK.CBLocation, A> create2PLog<A>(string prefix) {
      var l = logger<string>(NETWORK, prefix);
      return (loc, err) => l($"{loc}: {err}");
    }

    /// <summary>
    /// Logger for events that carry only a location.
    /// </summary>
    internal static Action<ChartboostSDK.CBLocation> logger(string prefix) =>
      logger<ChartboostSDK.CBLocation>(NETWORK, prefix);

    public static readonly AdNetworkProvider.Factory<FactoryData> factory =
      new AdNetworkProvider.Factory<FactoryData>(NETWORK,
        new[] {RuntimePlatform.Android},
        initData => {
          LORVARELConfig cfg = initData.cfg;

          // Settings initialization 
          ChartboostSDK.CBSettings.Instance.SetIOSAppId(cfg.chartboost.appId);
          // The same app id and signature go to the iOS, Android and Amazon slots.
          ChartboostSDK.CBSettings.Instance.SetIOSAppSecret(cfg.chartboost.appSignature);
          ChartboostSDK.CBSettings.Instance.SetAndroidAppId(cfg.chartboost.appId);
          ChartboostSDK.CBSettings.Instance.SetAndroidAppSecret(cfg.chartboost.appSignature);
          ChartboostSDK.CBSettings.Instance.SetAmazonAppId(cfg.chartboost.appId);
          ChartboostSDK.CBSettings.Instance.SetAmazonAppSecret(cfg.chartboost.appSignature);
          // Index 1 is used for Amazon builds and 0 otherwise.
          ChartboostSDK.CBSettings.Instance.SetAndroidPlatformIndex(Defines.AMAZON_PLATFORM ? 1 : 0);

          // initialization
          var chartboost = new GameObject("Chartboost").AddComponent<ChartboostSDK.Chartboost>();
          // Keeps the Chartboost component alive across scene loads, so its events keep arriving.
          UnityEngine.Object.DontDestroyOnLoad(chartboost.gameObject);

          // The flag is read only here, so turning logging on later attaches none of these
          // handlers.
          if (ObroVia.adNetworkLogging.value) {
            ChartboostSDK.Chartboost.didFailToLoadInterstitial += create2PLog<ChartboostSDK.CBImpressionError>("didFailToLoadInterstitial");
            ChartboostSDK.Chartboost.didDismissInterstitial += logger("didDismissInterstitial");
            ChartboostSDK.Chartboost.didCloseInterstitial += logger("didCloseInterstitial");
            ChartboostSDK.Chartboost.didClickInterstitial += logger("didClickInterstitial");
            ChartboostSDK.Chartboost.didCacheInterstitial += logger("didCacheInterstitial");
            ChartboostSDK.Chartboost.didFailToRecordClick += create2PLog<ChartboostSDK.CBClickError>("didFailToRecordClick");
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += create2PLog<ChartboostSDK.CBImpressionError>("didFailToLoadRewardedVideo");
            ChartboostSDK.Chartboost.didDismissRewardedVideo += logger("didDismissRewardedVideo");
            ChartboostSDK.Chartboost.didCloseRewardedVideo += logger("didCloseRewardedVideo");
            ChartboostSDK.Chartboost.didClickRewardedVideo += logger("didClickRewardedVideo");
            ChartboostSDK.Chartboost.didCacheRewardedVideo += logger("didCacheRewardedVideo");
            ChartboostSDK.Chartboost.didCompleteRewardedVideo += create2PLog<int>("didCompleteRewardedVideo");
            ChartboostSDK.Chartboost.didCacheInPlay += logger("didCacheInPlay");
            ChartboostSDK.Chartboost.didFailToLoadInPlay += create2PLog<ChartboostSDK.CBImpressionError>("didFailToLoadInPlay");
          }

          // With auto caching off, ads load only through the explicit cache calls below or from
          // the console.
          ChartboostSDK.Chartboost.setAutoCacheAds(false);
          // Re-registers the actions each time the console opens, all against the Default
          // location.
          DConsole.instance.onShow += dc => {
            var parent = dc.registrarFor(NETWORK.ToString());
            const ChartboostSDK.CBLocation location = ChartboostSDK.CBLocation.Default;
 

            parent.register("Cache Interstitial",     () => ChartboostSDK.Chartboost.cacheInterstitial(location));
            parent.register("Has Interstitial?",      () => ChartboostSDK.Chartboost.hasInterstitial(location));
            parent.register("Show Interstitial",      () => ChartboostSDK.Chartboost.showInterstitial(location));

            parent.register("Cache Rewarded Video",   () => ChartboostSDK.Chartboost.cacheRewardedVideo(location));
            parent.register("Has Rewarded Video?",    () => ChartboostSDK.Chartboost.hasRewardedVideo(location));
            parent.register("Show Rewarded Video",    () => ChartboostSDK.Chartboost.showRewardedVideo(location));
          };
          var data = new FactoryData();
          // Unlike the logging hooks, these routes are always attached, so show reports get events
          // whether or not logging is on.
          ChartboostSDK.Chartboost.didClickInterstitial += location => data.interstitial.clicked();
          ChartboostSDK.Chartboost.didCloseInterstitial += location => data.interstitial.closed();
          ChartboostSDK.Chartboost.didDisplayInterstitial += location => data.interstitial.shown();
          return createData(data);
        },
        null,
        data => {
	        const ChartboostSDK.CBLocation location = ChartboostSDK.CBLocation.Default;

          // Every cache success pushes Ad and every load failure pushes Fail, whatever the error
          // code. The handlers stay on the static events for the life of the app.
          var cacheResult = new Subject<CacheResult>();
          ChartboostSDK.Chartboost.didCacheInterstitial += cbLocation => cacheResult.push(CacheResult.Ad);
          ChartboostSDK.Chartboost.didFailToLoadInterstitial += (_, error) => cacheResult.push(CacheResult.Fail);

          return interstitialFns(
            NETWORK,
            () => ChartboostSDK.Chartboost.cacheInterstitial(location),
            report => {
              // The report is subscribed before the show call, so events raised by showing reach
              // it.
              data.interstitial.subscribe(report);
              ChartboostSDK.Chartboost.showInterstitial(location);
            },
            cacheResult,
            F.some<CheckIfHasAdNow>(() => ChartboostSDK.Chartboost.hasInterstitial(location))
          );
        },
        data => {
	        const ChartboostSDK.CBLocation location = ChartboostSDK.CBLocation.Default;

          var cacheResult = new Subject<CacheResult>();
          ChartboostSDK.Chartboost.didCacheRewardedVideo += _ => cacheResult.push(CacheResult.Ad);
          // NoAdFound is reported as NoFill and any other error as Fail, so a lack of ads is kept
          // apart from a failed load.
          ChartboostSDK.Chartboost.didFailToLoadRewardedVideo +=
            (_, error) => cacheResult.push(
              error == ChartboostSDK.CBImpressionError.NoAdFound
              ? CacheResult.NoFill
              : CacheResult.Fail
            );

          return rewardedFns(
            NETWORK,
            () => ChartboostSDK.Chartboost.cacheRewardedVideo(location),
            () => Future<bool>.async((p, f) => {
              // A completion resolves true and a dismissal false. Both go through tryComplete, so
              // whichever arrives first decides the result.
              Action<ChartboostSDK.CBLocation, int> onCompleted = (loc, reward) => p.tryComplete(true);
              Action<ChartboostSDK.CBLocation> onDismissed = loc => p.tryComplete(false);
              ChartboostSDK.Chartboost.didCompleteRewardedVideo += onCompleted;
              ChartboostSDK.Chartboost.didDismissRewardedVideo += onDismissed;
              // The handlers are attached before the show call, so they catch events raised during
              // it.
              ChartboostSDK.Chartboost.showRewardedVideo(location);
              // Once the future completes, the handlers for this show are removed, so they don't
              // pile up across shows.
              f.onComplete(_ => {
                ChartboostSDK.Chartboost.didCompleteRewardedVideo -= onCompleted;
                ChartboostSDK.Chartboost.didDismissRewardedVideo -= onDismissed;
              });
            }),
            cacheResult,
            F.some<CheckIfHasAdNow>(() => ChartboostSDK.Chartboost.hasRewardedVideo(location))
          );
        },
        null
      );
  }
}
