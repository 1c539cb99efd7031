/*
 * Plugs the AdBuddiz SDK into the ad network provider as a factory limited to the Android runtime.
 * The init step can hook logging onto the SDK's static events, sets the SDK log level and
 * publisher key, and adds debug console actions. The interstitial and rewarded setup steps turn
 * SDK events into Subject streams and listeners for interstitialFns and rewardedFns. Every handler
 * is added to static SDK events, so state is shared across the whole process. Only the rewarded
 * show step removes its handlers again.
 */
#pragma warning disable 414

using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class AdBuddizAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AdBuddiz;

    /// <summary>
    /// Empty payload: this network carries no data from init to the setup steps, so init passes
    /// default(FactoryData).
    /// </summary>
    struct FactoryData {}

    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<AdBuddizAdNet.FactoryData>(AdNetwork.AdBuddiz, new[] {
        RuntimePlatform.Android
      }, initData => {
        var cfg = initData.cfg;

        // The flag is read once at init, so turning logging on or off later neither adds nor
        // removes these handlers.
        if (ObroVia.adNetworkLogging.value) {
          AdBuddizManager.didCacheAd += () => log0(AdNetwork.AdBuddiz, "didCacheAd");
          AdBuddizManager.didClick += () => log0(AdNetwork.AdBuddiz, "didClick");
          AdBuddizManager.didFailToShowAd += err => log(AdNetwork.AdBuddiz, "didFailToShowAd", err);
          AdBuddizManager.didHideAd += () => log0(AdNetwork.AdBuddiz, "didHideAd");
          AdBuddizManager.didShowAd += () => log0(AdNetwork.AdBuddiz, "didShowAd");
          AdBuddizRewardedVideoManager.didFetch += () => log0(AdNetwork.AdBuddiz, $"{nameof(AdBuddizRewardedVideoManager)}.{nameof(AdBuddizRewardedVideoManager.didFetch)}");
          AdBuddizRewardedVideoManager.didFail += err => log(AdNetwork.AdBuddiz, $"{nameof(AdBuddizRewardedVideoManager)}.{nameof(AdBuddizRewardedVideoManager.didFail)}", err);
          AdBuddizRewardedVideoManager.didComplete += () => log0(AdNetwork.AdBuddiz, $"{nameof(AdBuddizRewardedVideoManager)}.{nameof(AdBuddizRewardedVideoManager.didComplete)}");
          AdBuddizRewardedVideoManager.didNotComplete += () => log0(AdNetwork.AdBuddiz, $"{nameof(AdBuddizRewardedVideoManager)}.{nameof(AdBuddizRewardedVideoManager.didNotComplete)}");
        }

        // The SDK logs at Info when the app logger has debug enabled, and at Error otherwise.
        AdBuddizBinding.SetLogLevel(Log.d.isDebug() ? AdBuddizBinding.ABLogLevel.Info : AdBuddizBinding.ABLogLevel.Error);
        AdBuddizBinding.SetAndroidPublisherKey(cfg.adBuddiz.publisherKey);
        // Both platform keys come from the same config value.
        AdBuddizBinding.SetIOSPublisherKey(cfg.adBuddiz.publisherKey);

        // This runs on each console show, so the actions are registered again every time the
        // console opens.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(AdNetwork.AdBuddiz.ToString());
          registrar.register("Test Mode On", AdBuddizBinding.SetTestModeActive);
          // Each iteration of foreach has its own copy of level, so each registered action sets
          // the level it was labelled with.
          foreach (var level in new [] {AdBuddizBinding.ABLogLevel.Error, AdBuddizBinding.ABLogLevel.Info, AdBuddizBinding.ABLogLevel.Silent}) {
            registrar.register($"Log Level={level}", () => AdBuddizBinding.SetLogLevel(level));
          }

          registrar.register("Has Interstitial?", AdBuddizBinding.IsReadyToShowAd);
          registrar.register("Show Interstitial", AdBuddizBinding.ShowAd);
          registrar.register("Fetch Rewarded", AdBuddizBinding.RewardedVideo.Fetch);
          registrar.register("Has Rewarded?", AdBuddizBinding.RewardedVideo.IsReadyToShow);
          registrar.register("Show Rewarded", AdBuddizBinding.RewardedVideo.Show);
        };

        return createData(default(FactoryData));
      }, setupInterstitials: data => {
        // The interstitial cache stream pushes only Ad, and only on didCacheAd; nothing here
        // pushes Fail.
        var cacheResult = new Subject<CacheResult>();
        AdBuddizManager.didCacheAd += () => cacheResult.push(CacheResult.Ad);

        var listeners = new SingleSubscriberAdEventListeners();
        AdBuddizManager.didShowAd += listeners.shown;
        AdBuddizManager.didClick += listeners.clicked;
        AdBuddizManager.didHideAd += listeners.closed;

        return interstitialFns(
          AdNetwork.AdBuddiz,
          cache: AdBuddizBinding.CacheAds,
          show: report => {
            // The report listener is subscribed before ShowAd, so events raised during the show
            // reach it.
            listeners.subscribe(report);
            AdBuddizBinding.ShowAd();
          },
          cacheResult: cacheResult,
          checkIfHasAdNow: F.some(new CheckIfHasAdNow(AdBuddizBinding.IsReadyToShowAd))
        );
      }, setupRewarded: data => {
        // A rewarded fetch pushes Ad on didFetch and Fail on didFail, whatever the error.
        var cacheResult = new Subject<CacheResult>();
        AdBuddizRewardedVideoManager.didFetch += () => cacheResult.push(CacheResult.Ad);
        AdBuddizRewardedVideoManager.didFail += _ => cacheResult.push(CacheResult.Fail);

        return rewardedFns(
          AdNetwork.AdBuddiz,
          cache: AdBuddizBinding.RewardedVideo.Fetch,
          show: () =>
            Future<bool>.async((p, f) => {
              // The handlers are attached before Show so an early result is not missed. For
              // example, didComplete calls p.complete(true), the future completes, and onComplete
              // detaches both handlers so a later video cannot reach this settled promise.
              AdBuddizRewardedVideoManager.didComplete += completed;
              AdBuddizRewardedVideoManager.didNotComplete += notCompleted;
              f.onComplete(_ => {
                AdBuddizRewardedVideoManager.didComplete -= completed;
                AdBuddizRewardedVideoManager.didNotComplete -= notCompleted;
              });

              AdBuddizBinding.RewardedVideo.Show();
              // The local functions below the return are still in scope above it, which is why the
              // handlers can name them.
              return;
              void completed() => p.complete(true);
              void notCompleted() => p.complete(false);
            }),
          cacheResult: cacheResult,
          checkIfHasAdNow: F.some(new CheckIfHasAdNow(AdBuddizBinding.RewardedVideo.IsReadyToShow))
        );
      });
  }
}
