/*
 * Connects the Aerserv network to the ad provider framework on Android only, by driving Java
 * wrapper objects for banners, interstitials and rewarded ads from C#. The factory's init step
 * builds one listener per ad kind, adds logging to them when enabled, registers debug-console
 * entries, and packs the listeners with the config into FactoryData. The setup callbacks later
 * read that data to create the ads. Each ad is paired with a Subject that turns its listener's
 * loaded and failed events into cache results. There is one listener per kind, so events from
 * debug-console ads and from the regular ads reach the same handlers.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Reactive;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;

namespace com.beltelor.ObroVia.AdNetworks {
  public class AerservAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Aerserv;

    ///  Listener and it's respected Kotlin class should be kept same as in aerserv_wrapper,
    /// (which expects same function names and package path) otherwise event won't be called
    public class AerservAdListener : BaseAdListener {
      public AerservAdListener() : base("com.beltelor.aerserv_wrapper.IAdListener") { }

      /// Called when an ad is loaded.
      [UsedImplicitly] void onAdLoaded() => invoke(() => adLoaded);
      public event Action adLoaded;

      /// Called when an ad has failed to load.
      [UsedImplicitly] void onAdFailedToLoad() => invoke(() => adFailedToLoad);
      public event Action adFailedToLoad;

      /// Called when an ad reward is acquired.
      [UsedImplicitly] void onReward() => invoke(() => adReward);
      public event Action adReward;

      // optional, if you want to respond to other events
      [UsedImplicitly] void onOtherEvent(string s) => invoke(() => otherEvent, s);
      /// <summary>
      /// Carries the raw event name as a string; AerservRewarded checks it for "AD_DISMISSED".
      /// </summary>
      public event Act<string> otherEvent;
    }

    /// <summary>
    /// Each handler logs the ad kind prefix plus the event name, e.g. "rewarded adReward" for a
    /// reward on the rewarded listener.
    /// </summary>
    static void setupDebugListeners(string prefix, AerservAdListener listener) {
      listener.adLoaded += logger0(NETWORK, $"{prefix} {nameof(listener.adLoaded)}");
      listener.adFailedToLoad += logger0(NETWORK, $"{prefix} {nameof(listener.adFailedToLoad)}");
      listener.adReward += logger0(NETWORK, $"{prefix} {nameof(listener.adReward)}");
      listener.otherEvent += (evt) => 
          log0(NETWORK, $"{prefix} {nameof(listener.otherEvent)} | {evt}");
    }

    /// <summary>
    /// Inside this expression the NETWORK parameter hides the class constant, so the banner fns,
    /// the console registrar and the Factory all use the caller's value. setupDebugListeners still
    /// uses the constant.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork NETWORK, Fn<LORVARELConfig, AerservCfg> getCfg) => 
      new AdNetworkProvider.Factory<FactoryData>(NETWORK,
        new[] { UnityEngine.RuntimePlatform.Android },
        initData => {
          var config = getCfg(initData.cfg);
  
          var bannerListener = new AerservAdListener();
          var interstitialListener = new AerservAdListener();
          var rewardedListener = new AerservAdListener();

          // These logging handlers are attached once, before any ad exists. They then see every
          // event of every later ad that shares a listener.
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
            setupDebugListeners("rewarded", rewardedListener);
          }

          // Each console show creates fresh locals, so both toggles start at false whenever the
          // console opens again. The creator lambdas read the locals only when invoked: picking
          // "top banner=True" before "banner" builds a top banner.
          DConsole.instance.onShow += _dc => {
            var dc = _dc.registrarFor(NETWORK.ToString());
            bool isTopBanner = false; bool preloadBanner = false;
            foreach (var b in DConsole.bools) {
              // A foreach variable is fresh on each iteration, so every entry assigns its own
              // value of b rather than the last one.
              dc.register($"top banner={b}", () => isTopBanner = b);
              dc.register($"preload banners={b}", () => preloadBanner = b);
            }

            registerBannerDConsole(dc, "banner",
              () => new AerservBanner(config.bannerPlacementId, isTopBanner, preloadBanner, bannerListener));
            registerInterstitialDConsole(dc, "interstitial", () => 
              new AerservInterstitial(config.interstitialPlacementId, interstitialListener, ObroVia.adNetworkTestMode.value));
            registerInterstitialDConsole(dc, "rewarded", () => 
              new AerservRewarded(config.rewardedPlacementId, rewardedListener, ObroVia.adNetworkTestMode.value));
          };

          return createData(new FactoryData(
            bannerListener, interstitialListener, rewardedListener, config
          ));
        },
        setupBanners: (data, type) => bannerFnsWithPreloading(
          NETWORK,
          () => new AerservBanner(
            data.cfg.bannerPlacementId,
            isTopBanner: type == BannerCfg.Type.Top,
            preloadBanners: data.cfg.preloadBanners,
            listener: data.bannerListener
          ),
          () => createCacheResult(data.bannerListener),
          data.cfg.preloadBanners,
          filterCacheResultsWhileShowing: false
        ),
        setupInterstitials: data => {
          // Each setup call creates one interstitial object and hands it to
          // standardInterstitialFns together with its own cache stream.
          var interstitial = new AerservInterstitial(
            data.cfg.interstitialPlacementId, data.interstitialListener,
  	        ObroVia.adNetworkTestMode.value
          );
          return standardInterstitialFns(
            NETWORK, interstitial,
            createCacheResult(data.interstitialListener)
          );
        },
        setupRewarded: data => {
          var interstitial = new AerservRewarded(
            data.cfg.rewardedPlacementId, data.rewardedListener,
            ObroVia.adNetworkTestMode.value
          );
          return standardRewardedFns(NETWORK, interstitial, createCacheResult(data.rewardedListener));
        }
      );

    /// <summary>
    /// Carries the three listeners and the Aerserv config from the init step to the setup
    /// callbacks, through createData.
    /// </summary>
    struct FactoryData {
      public readonly AerservAdListener bannerListener;
      public readonly AerservAdListener interstitialListener;
      public readonly AerservAdListener rewardedListener;
      public readonly AerservCfg cfg;

      public FactoryData(
        AerservAdListener bannerListener, AerservAdListener interstitialListener, 
        AerservAdListener rewardedListener,
        AerservCfg cfg
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
      }
    }

    class AerservBanner : StandardBanner {
      /// <summary>
      /// The arguments are passed in the order the Java wrapper's constructor takes them:
      /// placement, position, preload flag, listener proxy.
      /// </summary>
      public AerservBanner(string placement, bool isTopBanner, bool preloadBanners, AerservAdListener listener) : 
        base(Droid.javaObject("com.beltelor.aerserv_wrapper.Banner", placement, isTopBanner, preloadBanners, listener)) { }
    }

    class AerservInterstitial : StandardInterstitial {
      public AerservInterstitial(string placement, AerservAdListener listener, bool testMode) : 
        base(Droid.javaObject("com.beltelor.aerserv_wrapper.AerservInterstitial", placement, listener, testMode)) { }
    }

    class AerservRewarded : AerservInterstitial, IStandardRewarded {
      public event Action<bool> adWatched;

      public AerservRewarded(string placement, AerservAdListener listener, bool testMode) : 
        base(placement, listener, testMode) {
        // A reward raises adWatched(true), and an "AD_DISMISSED" other-event raises
        // adWatched(false). These handlers go onto the shared listener each time a rewarded object
        // is built, including the ones built from the console.
        listener.adReward += () => adWatched?.Invoke(true);
        listener.otherEvent += evt => { if (evt == "AD_DISMISSED") adWatched?.Invoke(false); };
      }
    }

    /// <summary>
    /// Each call adds new handlers to the listener and returns a new Subject. Every Subject made
    /// from one listener therefore gets Ad or Fail for the load result of any ad using that
    /// listener.
    /// </summary>
    static Subject<CacheResult> createCacheResult(AerservAdListener listener) {
      var cacheResult = new Subject<CacheResult>();
      listener.adLoaded += () => cacheResult.push(CacheResult.Ad);
      listener.adFailedToLoad += () => cacheResult.push(CacheResult.Fail);
      return cacheResult;
    }
  }
}
