/*
 * Sets up the MobFox ad network for Android, providing banners and interstitials; the last two
 * factory arguments are null. Init creates one banner listener that is shared through FactoryData,
 * so every banner, including those created from the debug console, reports to the same events.
 * Interstitials wrap a Java InterstitialAd object created on the UI thread and become usable only
 * after a one-second delay. Java callbacks arrive as methods on the listener classes, which
 * re-raise them as C# events that feed cache results and ad-event reports.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class MobFoxAdNet : AdNetworkProviderHelpers {
    [PublicAPI] public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.MobFox, new [] { RuntimePlatform.Android }, 
        initData => {
          var mobCfg = initData.cfg.mobFox;
          // This single listener instance is passed to every banner, so its events do not tell
          // which banner fired them.
          var bannerListener = new MobFoxBannerAdListener();
          if (ObroVia.adNetworkLogging.value) {
            bannerListener.noFill += logger0(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.noFill)}");
            bannerListener.clicked += logger0(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.clicked)}");
            bannerListener.closed += logger0(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.closed)}");
            bannerListener.loaded += logger0(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.loaded)}");
            bannerListener.finished += logger0(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.finished)}");
            bannerListener.failed += loggerAct<string>(NETWORK, $"{nameof(bannerListener)}#{nameof(bannerListener.failed)}");
          }
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            
            // The console interstitial gets its own new listener rather than one shared with the
            // real interstitial.
            var interstitial = new MobFoxInterstitial(mobCfg, createInterstitialListener());
            registrar.register("Load interstitial", interstitial.load);
            registrar.register("Show interstitial", interstitial.show);

            // The toggles are read only when Create banner is pressed; the option holds the most
            // recently created banner, and show and hide receive a getter so they use the current
            // one.
            var isTopBanner = RxRef.a(false);
            var preloadBanner = RxRef.a(true);
            registrar.registerToggle("top banner", isTopBanner);
            registrar.registerToggle("preload banner", preloadBanner);
            var banner = F.none<MobFoxBanner>();
            registrar.register("Create banner", () => banner = new MobFoxBanner(
              mobCfg, bannerListener, isTopBanner.value, preloadBanner.value
            ).some());
            registrar.register("Show banner", () => banner, b => b.setVisibility(true));
            registrar.register("Hide banner", () => banner, b => b.setVisibility(false));
          };
          return createData(new FactoryData(mobCfg, bannerListener));
        },
        (data, type) => bannerFnsWithPreloading(NETWORK, 
          () => new MobFoxBanner(
            data.mobFoxCfg, data.bannerAdListener,
            type == BannerCfg.Type.Top, data.mobFoxCfg.preloadBanner
          ),
          () => {
            // Each call adds further handlers to the shared banner listener and never removes
            // them, mapping loaded to Ad, failed to Fail and noFill to NoFill.
            var bannerLoaded = new Subject<CacheResult>();
            data.bannerAdListener.loaded += () => bannerLoaded.push(CacheResult.Ad);
            data.bannerAdListener.failed += _ => bannerLoaded.push(CacheResult.Fail);
            data.bannerAdListener.noFill += () => bannerLoaded.push(CacheResult.NoFill);
            return bannerLoaded;
          },
          data.mobFoxCfg.preloadBanner, filterCacheResultsWhileShowing: true
        ),
        data => {
          var cacheResult = new Subject<CacheResult>();

          var interstitialAdListener = createInterstitialListener();
          // Only Ad and Fail are reported for interstitials; NoFill and Expired are never pushed
          // here.
          interstitialAdListener.loaded += () => cacheResult.push(CacheResult.Ad);
          interstitialAdListener.failed += _ => cacheResult.push(CacheResult.Fail);

          var events = new SingleSubscriberAdEventListeners();
          interstitialAdListener.shown += events.shown;
          interstitialAdListener.clicked += events.clicked;
          interstitialAdListener.closed += events.closed;

          // Both cache and show wait on the delayed future, so a cache or show call in the first
          // second runs only once the delay ends.
          Future<MobFoxInterstitial> 
            interstitialF = Future.successful(new MobFoxInterstitial(data.mobFoxCfg, interstitialAdListener)),
            // MobFox returns an error in ad callback when trying to show
            // immediately after initializing class, so we have to impose the
            // delay before being able to show it.
            interstitial = interstitialF.flatMap(ad => Future.delay(1.second(), F.unit).map(_ => ad));

          return interstitialFns(
            NETWORK, 
            cache: () => interstitial.onComplete(ad => ad.load()),
            show: report => {
              // The report is subscribed before the show is queued, so it receives the listener's
              // shown, clicked and closed events.
              events.subscribe(report);
              interstitial.onComplete(ad => ad.show());
            },
            cacheResult: cacheResult, checkIfHasAdNow: F.none<CheckIfHasAdNow>()
          );
        }, null, null
      );

    const AdNetwork NETWORK = AdNetwork.MobFox;

    /// <summary>
    /// Holds the MobFox config and the single shared banner listener for the format constructors.
    /// </summary>
    struct FactoryData {
      [PublicAPI] public readonly MobFoxCfg mobFoxCfg;
      [PublicAPI] public readonly MobFoxBannerAdListener bannerAdListener;

      public FactoryData(MobFoxCfg mobFoxCfg, MobFoxBannerAdListener bannerAdListener) {
        this.mobFoxCfg = mobFoxCfg;
        this.bannerAdListener = bannerAdListener;
      }
    }

    static MobFoxInterstitialAdListener createInterstitialListener() {
      // Have to create new one because banner will complain that 
      // interstitialAdListener already has parent
      var listener = new MobFoxInterstitialAdListener();
      // Logging handlers are attached only if logging is enabled when the listener is created.
      if (ObroVia.adNetworkLogging.value) {
        listener.loaded += logger0(NETWORK, $"interstitialListener#{nameof(listener.loaded)}");
        listener.clicked += logger0(NETWORK, $"interstitialListener#{nameof(listener.clicked)}");
        listener.closed += logger0(NETWORK, $"interstitialListener#{nameof(listener.closed)}");
        listener.failed += loggerAct<string>(NETWORK, $"interstitialListener#{nameof(listener.failed)}");
        listener.finished += logger0(NETWORK, $"interstitialListener#{nameof(listener.finished)}");
      }
      return listener;
    }
  }

  public class MobFoxInterstitial {
    /// <summary>
    /// Assigned inside a UI-thread action in the constructor, and read by show and load inside
    /// their own UI-thread actions.
    /// </summary>
    private AndroidJavaObject interstitial;

    public MobFoxInterstitial(MobFoxCfg cfg, MobFoxInterstitialAdListener listener) {
      AndroidActivity.runOnUI(() => {
        interstitial = new AndroidJavaObject(
          "com.mobfox.sdk.interstitialads.InterstitialAd", 
          AndroidActivity.current.java
        );
        // The listener is attached before the inventory hash, which is set from cfg.propertyId.
        interstitial.Call("setListener", listener);
        interstitial.Call("setInventoryHash", cfg.propertyId);
      });
    }

    public void show() {
      AndroidActivity.runOnUI(() => interstitial.Call("show"));
    }

    public void load() {
      AndroidActivity.runOnUI(() => interstitial.Call("load"));
    }
  }

  /// <summary>
  /// Proxies the named Java listener interface; the Java side calls these methods by name, so their
  /// names and parameter lists must stay as they are. Each method raises the matching event through
  /// invoke.
  /// </summary>
  public class MobFoxInterstitialAdListener : BaseAdListener {
    public event Act<string> failed;
    public event Action finished;
    public event Action loaded;
    public event Action closed;
    public event Action clicked;
    public event Action shown;

    public MobFoxInterstitialAdListener() : base(
      "com.mobfox.sdk.interstitialads.InterstitialAdListener"
    ) { }

    [UsedImplicitly]
    public void onInterstitialLoaded(AndroidJavaObject a) { invoke(() => loaded); }
    [UsedImplicitly]
    public void onInterstitialFailed(AndroidJavaObject a, AndroidJavaObject exception) {
      // The Java exception is wrapped in Throwable, and only its message is passed on to failed
      // handlers.
      invoke(() => failed, new Throwable(exception).message);
    }
    [UsedImplicitly]
    public void onInterstitialClosed(AndroidJavaObject a) { invoke(() => closed); }
    /// <summary>
    /// Unlike the other callbacks, this one takes no ad argument.
    /// </summary>
    [UsedImplicitly]
    public void onInterstitialFinished() { invoke(() => finished); }
    [UsedImplicitly]
    public void onInterstitialClicked(AndroidJavaObject a) { invoke(() => clicked); }
    [UsedImplicitly]
    public void onInterstitialShown(AndroidJavaObject a) { invoke(() => shown); }
  }

  /// <summary>
  /// Builds the Java banner with the listener, property id, configured width and height, position
  /// flag and preload flag; StandardBanner handles everything else.
  /// </summary>
  public class MobFoxBanner : StandardBanner {
    public MobFoxBanner(MobFoxCfg cfg, MobFoxBannerAdListener listener,
      bool isTopBanner, bool preloadBanner) :
      base(new AndroidJavaObject(
          "com.beltelor.mobfox.LORVARELBanner", listener, cfg.propertyId,
          cfg.bannerSize.width, cfg.bannerSize.height, isTopBanner, preloadBanner
      )) { }
  }
}
