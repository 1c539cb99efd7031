#if UNITY_ANDROID
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  // Banners and interstitials through the maker's Smaato bridge.
  public class SmaatoAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Smaato;
    public const string PATH = "com.beltelor.smaato";

    struct FactoryData {
      public readonly SmaatoCfg cfg;
      public readonly SmaatoBannerAdListener bannerListener;
      public readonly SmaatoBannerStateListener bannerStateListener;
      public readonly SmaatoInterstitialAdListener interstitialListener;

      public FactoryData(
        SmaatoCfg cfg, SmaatoBannerAdListener bannerListener, SmaatoBannerStateListener bannerStateListener,
        SmaatoInterstitialAdListener interstitialListener
      ) {
        this.cfg = cfg;
        this.bannerListener = bannerListener;
        this.bannerStateListener = bannerStateListener;
        this.interstitialListener = interstitialListener;
      }
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg.smaato;
          var bannerListener = new SmaatoBannerAdListener();
          var bannerStateListener = new SmaatoBannerStateListener();
          var interstitialListener = new SmaatoInterstitialAdListener();
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners(bannerListener, bannerStateListener);
            setupDebugListeners(NETWORK, "interstitial", interstitialListener);
          }

          DConsole.instance.onShow += dc => {
            var r = dc.registrarFor(NETWORK.ToString());
            var isTopBanner = false;
            foreach (var b in DConsole.bools)
              r.register($"top banner={b}", () => { isTopBanner = b; });
            registerBannerDConsole(r, "banner", () =>
              new SmaatoBanner(cfg, isTopBanner, bannerListener, bannerStateListener)
            );
            registerInterstitialDConsole(r, "interstitial", () =>
              new SmaatoInterstitial(cfg.publisherId, cfg.interstitialAdSpaceId, interstitialListener)
            );
          };

          return createData(new FactoryData(cfg, bannerListener, bannerStateListener, interstitialListener));
        },
        setupBanners: (data, type) => bannerFnsWithPreloading(
          NETWORK,
          () => new SmaatoBanner(data.cfg, type == BannerCfg.Type.Top, data.bannerListener, data.bannerStateListener),
          () => createCacheResult(data.bannerListener),
          data.cfg.preloadBanner, filterCacheResultsWhileShowing: true
        ),
        setupInterstitials: data => {
          var listener = data.interstitialListener;
          var events = new SingleSubscriberAdEventListeners();
          listener.willShow += events.shown;
          listener.willOpenLandingPage += events.clicked;
          listener.willClose += events.closed;
          return standardInterstitialFns(
            NETWORK, new SmaatoInterstitial(data.cfg.publisherId, data.cfg.interstitialAdSpaceId, listener),
            createCacheResult(listener), events
          );
        }
      );

    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResult(SmaatoBannerAdListener listener) {
      var cacheResult = new Subject<CacheResult>();
      listener.bannerReady += () => cacheResult.push(CacheResult.Ad);
      listener.bannerNoFill += () => cacheResult.push(CacheResult.NoFill);
      listener.bannerLoadFailed += _ => cacheResult.push(CacheResult.Fail);
      return cacheResult;
    }

    internal static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResult(SmaatoInterstitialAdListener listener) {
      var cacheResult = new Subject<CacheResult>();
      listener.readyToShow += () => cacheResult.push(CacheResult.Ad);
      listener.failedToLoadAd += () => cacheResult.push(CacheResult.Fail);
      return cacheResult;
    }

    static void setupDebugListeners(SmaatoBannerAdListener listener, SmaatoBannerStateListener stateListener) {
      listener.bannerReady += logger0(NETWORK, $"banner {nameof(listener.bannerReady)}");
      listener.bannerNoFill += logger0(NETWORK, $"banner {nameof(listener.bannerNoFill)}");
      listener.bannerLoadFailed += loggerAct<string>(NETWORK, $"banner {nameof(listener.bannerLoadFailed)}");
      stateListener.willOpenLandingPage += logger0(NETWORK, $"banner {nameof(stateListener.willOpenLandingPage)}");
      stateListener.willCloseLandingPage += logger0(NETWORK, $"banner {nameof(stateListener.willCloseLandingPage)}");
    }

    internal static void setupDebugListeners(AdNetwork network, string prefix, SmaatoInterstitialAdListener listener) {
      listener.readyToShow += logger0(network, $"{prefix} {nameof(listener.readyToShow)}");
      listener.failedToLoadAd += logger0(network, $"{prefix} {nameof(listener.failedToLoadAd)}");
      listener.willShow += logger0(network, $"{prefix} {nameof(listener.willShow)}");
      listener.willOpenLandingPage += logger0(network, $"{prefix} {nameof(listener.willOpenLandingPage)}");
      listener.willClose += logger0(network, $"{prefix} {nameof(listener.willClose)}");
    }

    class SmaatoBanner : StandardBanner {
      public SmaatoBanner(
        SmaatoCfg cfg, bool isTopBanner, SmaatoBannerAdListener listener, SmaatoBannerStateListener stateListener
      ) : base(Droid.javaObject(
        PATH + ".Banner", AndroidActivity.current.java, cfg.publisherId, cfg.bannerAdSpaceId, isTopBanner,
        cfg.bannerKeywordList.getOrNull(), cfg.bannerSearchQuery.getOrNull(), cfg.bannerEnableCoppa,
        (int) cfg.bannerReloadFrequency, cfg.locationUpdate, cfg.preloadBanner, listener, stateListener
      )) {}
    }

    class SmaatoInterstitial : StandardInterstitial {
      public SmaatoInterstitial(int publisherId, int adSpaceId, SmaatoInterstitialAdListener listener) : base(
        Droid.javaObject(PATH + ".Interstitial", AndroidActivity.current.java, publisherId, adSpaceId, listener)
      ) {}
    }
  }

  public class SmaatoInterstitialAdListener : BaseAdListener {
    readonly IRxRef<bool> _showing = RxRef.a(initial: false);
    public IRxVal<bool> showing { get { return _showing; } }

    public event Action readyToShow;
    public event Action willShow;
    public event Action willOpenLandingPage;
    public event Action willClose;
    public event Action failedToLoadAd;

    public SmaatoInterstitialAdListener() : this("com.smaato.soma.interstitial.InterstitialAdListener") { }

    protected SmaatoInterstitialAdListener(string className) : base(className) { }

    [UsedImplicitly] protected void onReadyToShow() { invoke(() => readyToShow); }
    [UsedImplicitly] protected void onFailedToLoadAd() { invoke(() => failedToLoadAd); }
    [UsedImplicitly] protected void onWillOpenLandingPage() { invoke(() => willOpenLandingPage); }
    [UsedImplicitly] protected void onWillClose() {
      _showing.value = false;
      invoke(() => willClose);
    }

    [UsedImplicitly] protected void onWillShow() {
      _showing.value = true;
      invoke(() => willShow);
    }
  }

  #region Listeners
  public class SmaatoBannerStateListener : BaseAdListener {
    public SmaatoBannerStateListener() : base("com.smaato.soma.BannerStateListener") { }

    public event Action willOpenLandingPage;
    public event Action willCloseLandingPage;

    [UsedImplicitly] void onWillOpenLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willOpenLandingPage);
    [UsedImplicitly] void onWillCloseLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willCloseLandingPage);
  }

  public class SmaatoBannerAdListener : BaseAdListener {
    public event Action bannerReady;
    public event Action bannerNoFill;
    public event Act<string> bannerLoadFailed;

    public SmaatoBannerAdListener() : base("com.beltelor.smaato.IUnitySmaatoListener") {}

    [UsedImplicitly] void onBannerReady() => invoke(() => bannerReady);
    [UsedImplicitly] void onBannerLoadFailed(string errorCode) => invoke(() => bannerLoadFailed, errorCode);
    [UsedImplicitly] void onNoFill() => invoke(() => bannerNoFill);
  }

  public class SmaatoVASTAdListener : SmaatoInterstitialAdListener {
    public SmaatoVASTAdListener() : base("com.smaato.soma.video.VASTAdListener") { }
    protected SmaatoVASTAdListener(string className) : base(className) { }
  }

  public class SmaatoRewardedVideoListener : SmaatoVASTAdListener {
    public SmaatoRewardedVideoListener() : base("com.smaato.soma.video.RewardedVideoListener") { }

    public event Action rewardedVideoStarted;
    public event Action firstQuartileCompleted;
    public event Action secondQuartileCompleted;
    public event Action thirdQuartileCompleted;
    public event Action rewardedVideoCompleted;

    [UsedImplicitly] void onRewardedVideoStarted() => invoke(() => rewardedVideoStarted);
    [UsedImplicitly] void onFirstQuartileCompleted() => invoke(() => firstQuartileCompleted);
    [UsedImplicitly] void onSecondQuartileCompleted() => invoke(() => secondQuartileCompleted);
    [UsedImplicitly] void onThirdQuartileCompleted() => invoke(() => thirdQuartileCompleted);
    [UsedImplicitly] void onRewardedVideoCompleted() => invoke(() => rewardedVideoCompleted);
  }
  #endregion
}
#endif
