/*
 * Registers the InMobi ad network for Android. The init step applies targeting, starts the SDK and
 * builds one shared listener per ad format. The banner, interstitial and rewarded functions then
 * build ads around those listeners. Listener load events become CacheResult streams: Ad on
 * success, NoFill or Fail on failure. A rewarded show is wrapped in a Future that resolves from
 * the first reward, dismiss or display-failure event, and debug console entries let a developer
 * change log level, gender and banner settings and create test ads.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class InMobiAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.InMobi;
    
    /// <summary>
    /// Carries the three per-format listeners and the InMobi config from init to the banner,
    /// interstitial and rewarded functions.
    /// </summary>
    struct FactoryData {
      public readonly InMobiAdListener bannerListener;
      public readonly InMobiAdListener interstitialListener;
      public readonly InMobiAdListener rewardedListener;
      public readonly InMobiCfg cfg;

      public FactoryData(
        InMobiAdListener bannerListener, InMobiAdListener interstitialListener,
        InMobiAdListener rewardedListener, InMobiCfg cfg
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
      }
    }
    
    /// <summary>
    /// The network is offered only on Android, and the four lambdas are, in order, init, banner,
    /// interstitial and rewarded.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.InMobi, new[] {RuntimePlatform.Android}, initData => {
          var cfg = initData.cfg.inMobi;
          var targetingData = initData.deps.targetingData;
          
          // The SDK is raised to DEBUG only when this app's debug logging is on; otherwise the
          // SDK's own level is left as it is.
          if (Log.d.isDebug()) InMobiBridge.setLogLevel(InMobiBridge.LogLevel.DEBUG);
          // Each targeting value present is sent to the SDK; when none is present, no call is
          // made.
          foreach (var age in targetingData.age) { InMobiBridge.setAge(age); }
          foreach (var g in targetingData.gender) { InMobiBridge.setGender(g); }
          
          InMobiBridge.init(cfg.accountId);
          
          // Every ad of a format built later shares that format's listener, so events from all of
          // them arrive through it.
          var bannerListener = new InMobiAdListener();
          var interstitialListener = new InMobiAdListener();
          var rewardedListener = new InMobiAdListener();
          
          // Logging handlers are attached only if the flag is set at init; changing the flag
          // afterwards neither adds nor removes them.
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
            setupDebugListeners("rewarded", rewardedListener);
          }

          // These locals are created anew each time this handler runs, so the test settings start
          // again at top=false, preload=true and 320x50.
          DConsole.instance.onShow += dc => {
            var r = dc.registrarFor(NETWORK.ToString());
            
            // Status
            r.register("SDK version", () => InMobiBridge.version);
            
            // Log
            var logLevels = new[] {
              InMobiBridge.LogLevel.NONE, InMobiBridge.LogLevel.ERROR,
              InMobiBridge.LogLevel.DEBUG
            };
            for (var i = 0; i < logLevels.Length; i++) {
              // Each entry captures its own per-iteration local; capturing i instead would see 3
              // after the loop and index past the end of the array.
              var level = logLevels[i];
              r.register($"log level={level}", () => InMobiBridge.setLogLevel(level));
            }

            // Gender
            var genders = new[] { Gender.Male, Gender.Female };
            for (var i = 0; i < genders.Length; i++) {
              var g = genders[i];
              r.register($"gender={g}", () => InMobiBridge.setGender(g));
            }
            
            var isTopBanner = false;
            var preloadBanner = true;
            foreach (var b in DConsole.bools) {
              r.register($"top banner={b}", () => { isTopBanner = b; });
              r.register($"preload banner={b}", () => { preloadBanner = b; });
            }
            
            var bannerSize = new Size(320, 50);
            var sizes = new[] {
              new Size(320, 50),
              new Size(300, 50),
              new Size(728, 90)
            };
            for (var i = 0; i < sizes.Length; i++) {
              var s = sizes[i];
              r.register($"size={s}", () => bannerSize = s);
            }
            
            // The banner is built only when the entry is used, so it reads whatever toggles and
            // size were chosen before that.
            registerBannerDConsole(r, "banner", () =>
              new InMobiBanner(cfg.bannerPlacementId, isTopBanner, bannerSize,
              cfg.bannerRefreshInterval, preloadBanner, bannerListener)
            );

            registerInterstitialDConsole(r, "interstitial", () =>
              new InMobiInterstitial(cfg.interstitialPlacementId, interstitialListener)
            );

            // Test rewarded ads reuse the interstitial wrapper with the rewarded placement and
            // listener.
            registerInterstitialDConsole(r, "rewarded", () =>
              new InMobiInterstitial(cfg.rewardedPlacementId, rewardedListener)
            );
          };

          return createData(
            new FactoryData(bannerListener, interstitialListener, rewardedListener, cfg)
          );
        }, (data, bannerType) => {
          // Any banner type other than Top takes the bottom size.
          var isTopBanner = bannerType == BannerCfg.Type.Top;
          var bannerSize = isTopBanner ? data.cfg.topBannerSize : data.cfg.bottomBannerSize;
          return bannerFnsWithPreloading(NETWORK, () => {
            var banner = new InMobiBanner(
              data.cfg.bannerPlacementId, isTopBanner, bannerSize,
              data.cfg.bannerRefreshInterval, data.cfg.preloadBanner,
              data.bannerListener
            );
            if (Log.d.isDebug()) Log.d.debug(
              $"Created inmobi banner [top:{isTopBanner}] [account id:{data.cfg.accountId}] " +
              $"[placementId: {data.cfg.bannerPlacementId}] " +
              $"[refresh interval:{data.cfg.bannerRefreshInterval}]"
            );
            return banner;
          }, () => {
            // Each call makes a new stream and adds its handlers to the shared banner listener; a
            // NO_FILL failure pushes NoFill, and any other failure pushes Fail.
            var bannerLoaded = new Subject<CacheResult>();
            data.bannerListener.adLoadSucceeded += () =>
              bannerLoaded.push(CacheResult.Ad);
            data.bannerListener.adLoadFailed += (status, _) => 
              bannerLoaded.push(statusToCacheResult(status));
            return bannerLoaded;
          }, data.cfg.preloadBanner, true
        );}, data => {
          var l = data.interstitialListener;
          var isLoaded = createCacheResults(l);
          var ad = new InMobiInterstitial(data.cfg.interstitialPlacementId, l);

          // Shown, clicked and closed events are forwarded from the shared interstitial listener.
          var listeners = new SingleSubscriberAdEventListeners();
          l.adDisplayed += listeners.shown;
          l.adInteraction += listeners.clicked;
          l.adDismissed += listeners.closed;
          
          return standardInterstitialFns(NETWORK, ad, isLoaded, listeners);
        }, data => {
          var listener = data.rewardedListener;
          var rewarded = new InMobiInterstitial(data.cfg.rewardedPlacementId, listener);
          var isLoaded = createCacheResults(listener);

          return rewardedFns(
            NETWORK, rewarded.load, () =>
              Future<bool>.async((p, f) => {
                // Handlers are attached before show so no event from this showing is missed, and
                // they are removed once the future completes.
                listener.adDismissed += onDismiss;
                listener.adRewardActionCompleted += onComplete;
                listener.adDisplayFailed += onDismiss;
                f.onComplete(_ => {
                  listener.adDismissed -= onDismiss;
                  listener.adRewardActionCompleted -= onComplete;
                  listener.adDisplayFailed -= onDismiss;
                });
                
                rewarded.show();
                return;
                
                // tryComplete keeps only the first result, so a reward followed by a dismiss gives
                // true, while a dismiss or display failure without a reward gives false.
                void onComplete() => p.tryComplete(true);

                void onDismiss() => p.tryComplete(false);
              }), isLoaded, F.some<CheckIfHasAdNow>(() => rewarded.ready)
          );
        }
      );

    /// <summary>
    /// Only NO_FILL counts as NoFill; every other code, including timeouts and network errors, is
    /// Fail. The raw int is cast by declaration order, so status 1 becomes NO_FILL.
    /// </summary>
    static CacheResult statusToCacheResult(InMobiAdListener.StatusCode status) =>
      status == InMobiAdListener.StatusCode.NO_FILL 
        ? CacheResult.NoFill : CacheResult.Fail;

    /// <summary>
    /// Logs every listener event under the format prefix; load failures also log their status and
    /// message.
    /// </summary>
    static void setupDebugListeners(string prefix, InMobiAdListener listener) {
      listener.adLoadSucceeded += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adLoadSucceeded)}");
      listener.adDismissed += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adDismissed)}");
      listener.adDisplayed += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adDisplayed)}");
      listener.adInteraction += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adInteraction)}");
      listener.adLoadFailed += (status, message) => log(
        NETWORK, $"{prefix} {nameof(InMobiAdListener.adLoadFailed)}", $"{status}: {message}"
      );
      listener.adRewardActionCompleted +=
        logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adRewardActionCompleted)}");
      listener.userLeftApplication +=
        logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.userLeftApplication)}");
      listener.adReceived += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adReceived)}");
      listener.adDisplayFailed += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adDisplayFailed)}");
      listener.adWillDisplay += logger0(NETWORK, $"{prefix} {nameof(InMobiAdListener.adWillDisplay)}");
    }

    /// <summary>
    /// Each call creates a new Subject, which pushes Ad on load success and the mapped result on
    /// load failure.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(InMobiAdListener listener) {
      var onAvailabilityChange = new Subject<CacheResult>();
      listener.adLoadSucceeded += () => 
        onAvailabilityChange.push(CacheResult.Ad);
      listener.adLoadFailed += (status, _) => 
        onAvailabilityChange.push(statusToCacheResult(status));
      return onAvailabilityChange;
    }
  }
}
