/*
 * Sets up the MoPub ad network for Android, providing banner, interstitial and rewarded-video
 * handlers built from the MoPub section of the config. The init step can attach loggers to
 * MoPubManager's static events, adds debug console actions, and wraps the config in FactoryData,
 * which every format constructor receives. Each format constructor picks the tablet or phone ad
 * unit id, loads MoPub plugins for it, and turns MoPubManager's static events into a
 * Subject<CacheResult> for the shared helper functions. State passed between the cache, show and
 * hide closures lives in local variables captured by those closures.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Android;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Concurrent.Future;
using static com.beltelor.LORVARELLib.Functional.F;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace com.beltelor.ObroVia.AdNetworks {
  // ReSharper disable once ClassNeverInstantiated.Local
  class MoPubAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// The constructor takes, in order: the init step, then the banner, interstitial and rewarded
    /// constructors; the final argument is null.
    /// </summary>
    [PublicAPI] public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.MoPub, new [] { RuntimePlatform.Android },
        initData => {
          var config = initData.cfg;
          // Loggers are attached only if logging is enabled when init runs, and they are never
          // removed, so turning logging on or off afterwards changes nothing.
          if (ObroVia.adNetworkLogging.value) {
            MoPubManager.onAdClickedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onAdClickedEvent)}");
            MoPubManager.onAdCollapsedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onAdCollapsedEvent)}");
            MoPubManager.onAdExpandedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onAdExpandedEvent)}");
            MoPubManager.onAdFailedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onAdFailedEvent)}");
            MoPubManager.onAdLoadedEvent += logger<float>(NETWORK, $"{nameof(MoPubManager.onAdLoadedEvent)}");
            MoPubManager.onInterstitialClickedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialClickedEvent)}");
            MoPubManager.onInterstitialDismissedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialDismissedEvent)}");
            MoPubManager.onInterstitialFailedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialFailedEvent)}");
            MoPubManager.onInterstitialLoadedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialLoadedEvent)}");
            MoPubManager.onInterstitialShownEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialShownEvent)}");
            MoPubManager.onInterstitialExpiredEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onInterstitialExpiredEvent)}");
            MoPubManager.onRewardedVideoLoadedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onRewardedVideoLoadedEvent)}");
            MoPubManager.onRewardedVideoFailedEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onRewardedVideoFailedEvent)}");
            MoPubManager.onRewardedVideoExpiredEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onRewardedVideoExpiredEvent)}");
            MoPubManager.onRewardedVideoFailedToPlayEvent += logger<string>(NETWORK, $"{nameof(MoPubManager.onRewardedVideoFailedToPlayEvent)}");
            MoPubManager.onRewardedVideoReceivedRewardEvent += logger<MoPubManager.RewardedVideoData>(NETWORK, $"{nameof(MoPubManager.onRewardedVideoReceivedRewardEvent)}");
          }
          // Runs each time the debug console opens, so ad unit ids are recomputed and actions
          // registered again on every show.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            var bannerAdId = bannerAdUnitId(config.moPub);
            foreach (var type in bannerTypes) 
              registrar.register($"Create banner {type}", () => createBanner(type, bannerAdId));
            foreach (var b in DConsole.bools) 
              registrar.register($"showBanner({b})", () => MoPub.showBanner(bannerAdId, b));

            var interstitialId = interstitialAdUnitId(config.moPub);
            registrar.register("Request interstitial", () => MoPub.requestInterstitialAd(interstitialId, ""));
            registrar.register("Show interstitial", () => MoPub.showInterstitialAd(interstitialId));

            var rewardedId = rewardedAdUnitId(config.moPub);
            // Passes the same argument list as the real rewarded cache action further down, so a
            // console request behaves like a normal cache.
            registrar.register("request rewarded", () => MoPub.requestRewardedVideo(
              rewardedId, null, null, 99999, 99999, null
            ));

            registrar.register("show rewarded", () => MoPub.showRewardedVideo(rewardedId));
          };
          // Only the MoPub config section is stored; the format constructors read their ad unit
          // ids back from it.
          var data = new FactoryData(config.moPub);
          return createData(data);
        },
        (data, type) => {
          var bannerId = bannerAdUnitId(data.cfg);
          // The banner plugins for this ad unit are loaded before any banner can be created by the
          // closures below.
          MoPub.loadBannerPluginsForAdUnits(bannerId.a());

          // The cached and showing flags are shared by the static MoPubManager handlers and the
          // show and hide closures; each call to this constructor adds its own handlers and gets
          // its own flags.
          var cacheResult = new Subject<CacheResult>();
          var cached = false;
          var showing = false;

          // Preload mode creates the banner hidden during cache and reports loads as Ad only while
          // it is not visible. A failure after a cached load reports Expired and clears the cache;
          // any other failure reports Fail. Example: load, then fail, then fail pushes Ad, then
          // Expired, then Fail.
          if (data.cfg.preloadBanners) {
            MoPubManager.onAdLoadedEvent += _ => {
              if (!showing) {
                cached = true;
                cacheResult.push(CacheResult.Ad);
              }
            };
            MoPubManager.onAdFailedEvent += _ => {
              if (cached) {
                cached = false;
                cacheResult.push(CacheResult.Expired);
              }
              else cacheResult.push(CacheResult.Fail);
            };

            return bannerFns(
              NETWORK,
              cache: () => {
                // createBanner runs on the calling thread, while the hide call that follows is
                // posted to the Android UI thread.
                createBanner(type, bannerId);
                AndroidActivity.runOnUI(() =>
                  MoPub.showBanner(bannerId, false)
                );
              },
              show: () => {
                // Clearing cached here means a failure while the banner is visible reports Fail
                // rather than Expired.
                cached = false;
                MoPub.showBanner(bannerId, true);
                showing = true;
              },
              hide: () => {
                MoPub.showBanner(bannerId, false);
                showing = false;
              },
              cacheResult: cacheResult, checkIfHasAdNow: F.none<CheckIfHasAdNow>()
            );
          }
          else {
            // Without preloading, cache reports Ad straight away without any network request. The
            // banner is created only on show and destroyed on hide, and bannerCreated keeps both
            // calls from repeating. No MoPub events are handled here, so Fail and Expired are
            // never pushed.
            var bannerCreated = false;

            return bannerFns(
              NETWORK, 
              cache: () => {
                if (!bannerCreated) cacheResult.push(CacheResult.Ad);
              },
              show: () => {
                if (!bannerCreated) {
                  createBanner(type, bannerId);
                  bannerCreated = true;
                }
              },
              hide: () => {
                if (bannerCreated) {
                  MoPub.destroyBanner(bannerId);
                  bannerCreated = false;
                }
              }, 
              cacheResult: cacheResult, checkIfHasAdNow: F.none<CheckIfHasAdNow>()
            );
          }
        },
        data => {
          var adUnitId = interstitialAdUnitId(data.cfg);
          MoPub.loadInterstitialPluginsForAdUnits(adUnitId.a());

          var cacheResult = new Subject<CacheResult>();
          MoPubManager.onInterstitialLoadedEvent += _ => cacheResult.push(CacheResult.Ad);
          MoPubManager.onInterstitialFailedEvent += _ => cacheResult.push(CacheResult.Fail);
          MoPubManager.onInterstitialExpiredEvent += _ => cacheResult.push(CacheResult.Expired);

          // Click, shown and dismiss callbacks go through this listener to whichever report is
          // subscribed at show time.
          var events = new SingleSubscriberAdEventListeners();
          MoPubManager.onInterstitialClickedEvent += _ => events.clicked();
          MoPubManager.onInterstitialShownEvent += _ => events.shown();
          MoPubManager.onInterstitialDismissedEvent += _ => events.closed();

          return interstitialFns(
            NETWORK, 
            cache: () => {
              // The isDebug check avoids building the message string when debug logging is off.
              if (Log.d.isDebug()) Log.d.debug($"Requesting mopub interstitial: tablet={isTablet}");
              MoPub.requestInterstitialAd(adUnitId, "");
            },
            show: report => {
              // Subscribing before the show call lets the report receive the shown and click
              // events that this show produces.
              events.subscribe(report);
              MoPub.showInterstitialAd(adUnitId);
            },
            cacheResult, F.none<CheckIfHasAdNow>()
          );
        },
        data => {
          var adUnitId = rewardedAdUnitId(data.cfg);
          MoPub.loadRewardedVideoPluginsForAdUnits(adUnitId.a());
          // Rewarded video is initialized after its plugins are loaded, once for each call to this
          // constructor.
          MoPub.initializeRewardedVideo();

          var cacheResult = new Subject<CacheResult>();
          MoPubManager.onRewardedVideoLoadedEvent += _ => cacheResult.push(CacheResult.Ad);
          MoPubManager.onRewardedVideoFailedEvent += _ => cacheResult.push(CacheResult.Fail);
          MoPubManager.onRewardedVideoExpiredEvent += _ => cacheResult.push(CacheResult.Expired);

          return rewardedFns(
            NETWORK,
            cache: () => MoPub.requestRewardedVideo(
              adUnitId, null, null, 99999, 99999, null
            ),
            show: () => Future<bool>.async((p, f) => {
              Action<MoPubManager.RewardedVideoData> onReward = _ => p.complete(true);
              Action<string> onFail = _ => p.complete(false);
              MoPubManager.onRewardedVideoReceivedRewardEvent += onReward;
              MoPubManager.onRewardedVideoFailedEvent += onFail;
              MoPubManager.onRewardedVideoClosedEvent += onFail;
              MoPubManager.onRewardedVideoFailedToPlayEvent += onFail;
              f.onComplete(_ => {
                MoPubManager.onRewardedVideoReceivedRewardEvent -= onReward;
                MoPubManager.onRewardedVideoFailedEvent -= onFail;
                MoPubManager.onRewardedVideoClosedEvent -= onFail;
                MoPubManager.onRewardedVideoFailedToPlayEvent -= onFail;
              });

              MoPub.showRewardedVideo(adUnitId);
            }),
            cacheResult, F.none<CheckIfHasAdNow>()
          );
        },
        null
      );

    const AdNetwork NETWORK = AdNetwork.MoPub;

    /// <summary>
    /// Carries the MoPub config from the init step to each format constructor.
    /// </summary>
    struct FactoryData {
      [PublicAPI] public readonly MoPubCfg cfg;

      [PublicAPI]
      public FactoryData(MoPubCfg cfg) { this.cfg = cfg; }
    }

    /// <summary>
    /// Maps the banner type to a screen position, then creates the banner; unknown types throw
    /// ArgumentException from convert before any MoPub call.
    /// </summary>
    private static void createBanner(BannerCfg.Type type, string bannerId) {
      var position = convert(type);
      if (Log.d.isDebug()) Log.d.debug($"Creating mopub banner [type:{position}, tablet:{isTablet}]");
      MoPub.createBanner(bannerId, position);
    }

    /// <summary>
    /// Bottom maps to BottomCenter and Top to TopCenter; throws&lt;T&gt; lets the exception appear
    /// as the switch's return value.
    /// </summary>
    static MoPubAdPosition convert(BannerCfg.Type type) {
      switch (type) {
        case BannerCfg.Type.Bottom: return MoPubAdPosition.BottomCenter;
        case BannerCfg.Type.Top: return MoPubAdPosition.TopCenter;
        default:
          return throws<MoPubAdPosition>(new ArgumentException($"Unknown banner type: {type}"));
      }
    }

    /// <summary>
    /// isTablet chooses the id set, so on a tablet this returns tabletInterstitialAdId and on other
    /// devices interstitialAdId; the banner and rewarded lookups below follow the same rule.
    /// </summary>
    static string interstitialAdUnitId(MoPubCfg data) =>
      isTablet ? data.tabletInterstitialAdId : data.interstitialAdId;

    static string bannerAdUnitId(MoPubCfg data) =>
      isTablet ? data.tabletBannerAdId : data.bannerAdId;

    static string rewardedAdUnitId(MoPubCfg data) =>
      isTablet ? data.tabletRewardedAdId : data.rewardedAdId;
  }
}
