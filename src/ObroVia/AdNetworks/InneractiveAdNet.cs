/*
 * Sets up an Android-only ad network provider that connects the Inneractive bridge to the shared
 * banner and interstitial code. The init callback sets logging and starts the bridge. It then
 * creates one banner listener and one interstitial listener, packs them with config and targeting
 * into FactoryData, and adds debug console actions. Banner expand and collapse events drive the
 * UI-input signal. The setupBanners and setupInterstitials callbacks receive that FactoryData and
 * build ads through createBanner and createInterstitial, turning listener events into cache
 * results and show, click and close reports.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Android;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class InneractiveAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Inneractive;

    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<
      FactoryData
    >(
      AdNetwork.Inneractive, new[] { RuntimePlatform.Android },
      initData => {
        var cfg = initData.cfg;
        var inneractiveCfg = cfg.inneractive;
        var age = initData.deps.targetingData.age;
        var gender = initData.deps.targetingData.gender;

        // The logging flag is read once during init, so it decides both the bridge's verbosity and
        // whether debug listeners are attached; changing it later affects neither.
        if (ObroVia.adNetworkLogging.value)
          InneractiveBridge.setLogLevel(AndroidLogLevel.VERBOSE);
        InneractiveBridge.init();

        var bannerListener = new InneractiveBannerAdListener();
        var intAdListener = new InneractiveInterstitialAdListener();
        if (ObroVia.adNetworkLogging.value) {
          setupDebugListeners(bannerListener);
          setupDebugListeners(intAdListener);
        }

        var factoryData = new FactoryData(bannerListener, intAdListener, inneractiveCfg, age, gender);

        // This handler runs each time the console is shown and registers a new set of actions
        // then.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(NETWORK.ToString());
          foreach (var level in AndroidLogLevels.levels) {
            registrar.register($"log level={level}", () => InneractiveBridge.setLogLevel(level));
          }
          foreach (var b in DConsole.bools) {
            registrar.register($"video test mode={b}", () => InneractiveBridge.setVideoTestMode(b));
          }

          // These locals are declared inside the show handler, so they reset to bottom placement
          // with preloading whenever the console opens. The register lambdas change them, and the
          // banner factory below reads them when a banner is created, so picking "top banner=True"
          // first makes the next console banner a top banner.
          bool isTopBanner = false;
          bool preloadBanner = true;
          foreach (var b in DConsole.bools) {
            registrar.register($"top banner={b}", () => { isTopBanner = b; });
            registrar.register($"preload banner={b}", () => { preloadBanner = b; });
          }

          registerBannerDConsole(
            registrar, "banner",
            () => createBanner(factoryData, isTopBanner, preloadBanner)
          );

          registerInterstitialDConsole(
            registrar, "interstitial", () => createInterstitial(factoryData)
          );
        };

        // Expanding a banner sets input to be disabled without a spinner, and collapsing sets it
        // back to False; the other two signals are fixed at false.
        var disableUIInput = RxRef.a(AdNetworkSignals.DisableUIInput.False);
        bannerListener.onExpanded += () => { disableUIInput.value = AdNetworkSignals.DisableUIInput.WithoutSpinner; };
        bannerListener.onCollapsed += () => { disableUIInput.value = AdNetworkSignals.DisableUIInput.False; };

        var signals = new AdNetworkSignals(
          disableUIInput,
          RxVal.cached(false),
          RxVal.cached(false)
        );

        return createData(factoryData, signals);
      },
      setupBanners: (data, type) => bannerFnsWithPreloading(
        AdNetwork.Inneractive,
        () => createBanner(data, type == BannerCfg.Type.Top, data.cfg.preloadBanner),
        () => createCacheResults(data.bannerListener),
        preload: data.cfg.preloadBanner, filterCacheResultsWhileShowing: true
      ),
      setupInterstitials: data => {
        var interAdListener = data.interstitialListener;
        // One interstitial instance is created per setup and reused for every cache and show call.
        var interstitial = createInterstitial(data);
        // The listener handlers forward to these events. Each show subscribes its report before
        // calling show(), so events raised while that ad is shown go to that report.
        var events = new SingleSubscriberAdEventListeners();
        interAdListener.onShow += events.shown;
        interAdListener.onClick += events.clicked;
        interAdListener.onDismiss += events.closed;
        // With no checkIfHasAdNow, whether an ad is ready is known only from the cache result
        // stream.
        return interstitialFns(
          AdNetwork.Inneractive,
          cache: () => interstitial.load(),
          show: report => { events.subscribe(report); interstitial.show(); },
          cacheResult: createCacheResults(interAdListener),
          checkIfHasAdNow: F.none<CheckIfHasAdNow>()
        );
      }
    );

    /// <summary>
    /// Immutable bundle passed from init to the setup callbacks. Every banner and interstitial
    /// built from it shares the two listeners inside.
    /// </summary>
    struct FactoryData {
      public readonly InneractiveBannerAdListener bannerListener;
      public readonly InneractiveInterstitialAdListener interstitialListener;
      public readonly InneractiveCfg cfg;
      public readonly Option<Age> age;
      public readonly Option<Gender> gender;

      public FactoryData(
        InneractiveBannerAdListener bannerListener,
        InneractiveInterstitialAdListener interstitialListener,
        InneractiveCfg cfg, Option<Age> age, Option<Gender> gender
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.cfg = cfg;
        this.age = age;
        this.gender = gender;
      }
    }

    /// <summary>
    /// Attaches loggers for events common to both ad kinds, tagging each message with the ad kind.
    /// It is reached only when ad network logging is on.
    /// </summary>
    static void setupBaseDebugListeners(string prefix, InneractiveBaseAdListener listener) {
      listener.onLoaded += logger0(NETWORK, $"{prefix} {nameof(listener.onLoaded)}");
      listener.onClick += logger0(NETWORK, $"{prefix} {nameof(listener.onClick)}");
      listener.onAdWillOpenExternalApp +=
        logger0(NETWORK, $"{prefix} {nameof(listener.onAdWillOpenExternalApp)}");
      listener.onInternalBrowserDismissed +=
        logger0(NETWORK, $"{prefix} {nameof(listener.onInternalBrowserDismissed)}");
      listener.onFailure += loggerAct<InneractiveBridge.ErrorCode>(NETWORK, $"{prefix} {nameof(listener.onFailure)}");
    }

    static void setupDebugListeners(InneractiveBannerAdListener listener) {
      setupBaseDebugListeners("banner", listener);
      listener.onCollapsed += logger0(NETWORK, $"banner {nameof(listener.onCollapsed)}");
      listener.onExpanded += logger0(NETWORK, $"banner {nameof(listener.onExpanded)}");
      listener.onResized += logger0(NETWORK, $"banner {nameof(listener.onResized)}");
    }

    static void setupDebugListeners(InneractiveInterstitialAdListener listener) {
      setupBaseDebugListeners("interstitial", listener);
      listener.onShow += logger0(NETWORK, $"interstitial {nameof(listener.onShow)}");
      listener.onDismiss += logger0(NETWORK, $"interstitial {nameof(listener.onDismiss)}");
      listener.onVideoCompleted += logger0(NETWORK, $"interstitial {nameof(listener.onVideoCompleted)}");
    }

    /// <summary>
    /// Each call makes a new subject that subscribes to the listener. It pushes Ad on load, NoFill
    /// when the error code is NO_FILL and Fail for any other error. Because the listener is shared,
    /// every ad on it feeds every stream created this way.
    /// </summary>
    static IObservable<CacheResult> createCacheResults(InneractiveBaseAdListener listener) {
      var cacheSubject = new Subject<CacheResult>();
      listener.onLoaded += () => cacheSubject.push(CacheResult.Ad);
      listener.onFailure += error => cacheSubject.push(
        error == InneractiveBridge.ErrorCode.NO_FILL ? CacheResult.NoFill : CacheResult.Fail
      );
      return cacheSubject;
    }

    /// <summary>
    /// Every banner is given the single shared bannerListener, so events from all banners reach the
    /// same handlers, including the expand and collapse signal wiring.
    /// </summary>
    static InneractiveBanner createBanner(FactoryData data, bool isTopBanner, bool preloadBanner) {
      return new InneractiveBanner(
        data.cfg.bannerAppId, isTopBanner, data.bannerListener, data.cfg.bannerRefreshInterval,
        data.age, data.gender, F.none<string>(), data.cfg.keywords, preloadBanner
      );
    }

    /// <summary>
    /// Orientation comes from LORVARELSettings.portrait and skip behaviour from config.
    /// </summary>
    static InneractiveInterstitial createInterstitial(FactoryData data) {
      return new InneractiveInterstitial(
        data.cfg.interstitialAppId, data.age, data.gender, F.none<string>(), data.cfg.keywords,
        data.interstitialListener, LORVARELSettings.portrait, data.cfg.skipMode
      );
    }
  }
}
