/*
 * Registers an Android-only ad network provider that connects a native SDK plugin to banners,
 * interstitials and rewarded ads. The init step creates the SDK and a persistent GameObject whose
 * AppLovinCallbacks component receives string events from the native side. It then sets the key,
 * initializes the SDK and returns a FactoryData that the banner, interstitial and rewarded
 * builders all share. Each banner gets its own Java-side listener. Interstitials and rewarded ads
 * instead read the shared callbacks component, which turns event strings into typed C# events. The
 * builders feed these events into CacheResult streams and load/show functions from the helper base
 * class.
 */
using System;
using System.Linq;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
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
  class AppLovinAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AppLovin;

    const string PATH = "com.beltelor.applovin_wrapper";
    /// <summary>
    /// Java interface name given to each banner listener proxy; the native banner calls that
    /// interface's methods by name.
    /// </summary>
    const string IUNITY_AD_LISTENER = PATH + ".IUnityAdListener";
    const string BANNER = PATH + ".banner.Banner";

    /// <summary>
    /// Arguments after the platform list are the init, banner, interstitial and rewarded builders,
    /// then null. Every builder after init receives the FactoryData that init returned.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.AppLovin, new[] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg;
          var sdk = AppLovin.getDefaultPlugin();

          // The SDK is given only this GameObject's name as its listener, so the object keeps that
          // name and is kept alive across scene loads by DontDestroyOnLoad.
          var callbacksGO = new GameObject("applovin callbacks");
          var callbacks = callbacksGO.AddComponent<AppLovinCallbacks>();
          sdk.setAdListener(callbacksGO.name);
          UnityEngine.Object.DontDestroyOnLoad(callbacksGO);
          if (ObroVia.adNetworkLogging.value) {
            callbacks.eventReceived += logger<string>(NETWORK, "eventReceived");
          }

          // The SDK key is set before initializeSdk runs. Test ads are switched on only after
          // initialization.
          sdk.setSdkKey(cfg.appLovin.sdkKey);
          sdk.initializeSdk();

          #pragma warning disable 252
          if (ObroVia.adNetworkTestMode.value) AppLovin.SetTestAdsEnabled("true");
          #pragma warning restore 252
          // Each time the debug console opens, adds a section for this network. It holds a toggle
          // for banner position and buttons that call the SDK's interstitial and rewarded methods
          // directly, without going through the provider's CacheResult streams.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            // Captured by the banner factory below, so the toggle's value at the moment a banner
            // is created decides where that banner goes.
            var isTopBanner = false;
            registrar.registerToggle("top banner", () => isTopBanner, v => isTopBanner = v, null);
            registerBannerDConsole(
              registrar, "banner",
              () => {
                // Debug-console banners always log their listener events, whatever the
                // adNetworkLogging setting.
                var bannerListener = new AppLovinBannerListener();
                registerLogger(NETWORK, "dconsole-banner", bannerListener);
                return new AppLovinBanner(isTopBanner, bannerListener);
              }
            );

            registrar.register("Preload interstitial", () => sdk.preloadInterstitial());
            registrar.register("Interstitial loaded?", () => sdk.hasPreloadedInterstitial());
            registrar.register("Show Interstitial", () => sdk.showInterstitial());

            registrar.register("Load Incentivized", () => sdk.loadIncentInterstitial());
            registrar.register("Has Incentivized?", () => sdk.isIncentInterstitialReady());
            registrar.register("Show Incentivized", () => sdk.showIncentInterstitial());
          };

          return createData(new FactoryData(sdk, callbacks));
        }, (data, type) => {
          // A fresh listener per banner feeds both optional logging and that banner's CacheResult
          // stream.
          var bannerListener = new AppLovinBannerListener();
          if (ObroVia.adNetworkLogging.value) {
            registerLogger(NETWORK, "banner", bannerListener);
          }
          return standardBannerFns(
            AdNetwork.AppLovin, new AppLovinBanner(type == BannerCfg.Type.Top, bannerListener), createCacheResults(bannerListener)
          );
        }, data => {
          // Interstitial load outcomes from the shared callbacks map true to Ad and false to Fail;
          // this path never produces NoFill.
          var cacheResult = new Subject<CacheResult>();
          data.callbacks.onInterstitialLoad += success => cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);

          var events = new SingleSubscriberAdEventListeners();
          data.callbacks.onInterstitialDisplayed += events.shown;
          data.callbacks.onInterstitialHidden += events.closed;

          return interstitialFns(
            AdNetwork.AppLovin, () => data.sdk.preloadInterstitial(),
            report => {
              // The report sink is subscribed before showInterstitial so that shown and closed
              // events from this display reach it.
              events.subscribe(report);
              data.sdk.showInterstitial();
            },
            cacheResult, F.some<CheckIfHasAdNow>(() => data.sdk.hasPreloadedInterstitial())
          );
        }, data => {
          var cacheResult = new Subject<CacheResult>();
          data.callbacks.onRewardedLoad += success => cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);

          return rewardedFns(
            NETWORK, () => data.sdk.loadIncentInterstitial(),
            () => Future<bool>.async((p, __) => {
              Action persuadeHMistress = () => p.complete(true);
              Action fuckYou = () => p.complete(false);

              data.callbacks.onRewardApproved += persuadeHMistress;
              data.callbacks.onRewardRejected += fuckYou;
              data.callbacks.onRewardTimeout += fuckYou;
              data.callbacks.onUserClosedEarly += fuckYou;

              // Once the future completes, all four handlers are removed from the shared
              // callbacks. This stops them piling up across shows and keeps a later show's events
              // from touching a finished promise.
              __.onComplete(_ => {
                data.callbacks.onRewardApproved -= persuadeHMistress;
                data.callbacks.onRewardRejected -= fuckYou;
                data.callbacks.onRewardTimeout -= fuckYou;
                data.callbacks.onUserClosedEarly -= fuckYou;
              });
              
              // Show is called only after the handlers are attached, so no reward event raised
              // during display is missed.
              data.sdk.showIncentInterstitial();
            }), 
            cacheResult, F.some<CheckIfHasAdNow>(() => data.sdk.isIncentInterstitialReady())
          );
        }, null
      );

    /// <summary>
    /// Maps banner listener events to CacheResult values: adReceived gives Ad, noFill gives NoFill,
    /// and adNotReceived with any message gives Fail.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(AppLovinBannerListener bannerListener) {
      var sub = new Subject<CacheResult>();
      bannerListener.adReceived += () => sub.push(CacheResult.Ad);
      bannerListener.noFill += () => sub.push(CacheResult.NoFill);
      bannerListener.adNotReceived += _ => sub.push(CacheResult.Fail);
      return sub;
    }

    /// <summary>
    /// Labels take the form prefix|event; for example, prefix "banner" and adClicked log as
    /// "banner|adClicked".
    /// </summary>
    static void registerLogger(AdNetwork network, string prefix, AppLovinBannerListener bannerListener) {
      bannerListener.adClicked += logger0(network, $"{prefix}|{nameof(bannerListener.adClicked)}");
      bannerListener.adReceived += logger0(network, $"{prefix}|{nameof(bannerListener.adReceived)}");
      bannerListener.adDisplayed += logger0(network, $"{prefix}|{nameof(bannerListener.adDisplayed)}");
      bannerListener.adHidden += logger0(network, $"{prefix}|{nameof(bannerListener.adHidden)}");
      bannerListener.noFill += logger0(network, $"{prefix}|{nameof(bannerListener.noFill)}");
      bannerListener.adNotReceived += loggerAct<string>(network, $"{prefix}|{nameof(bannerListener.adNotReceived)}");
    }

    /// <summary>
    /// Immutable pair handed from init to each ad builder. The hash folds both references with
    /// multiply-by-397 then XOR, giving (0*397 ^ h(sdk))*397 ^ h(callbacks); a null field counts as
    /// 0.
    /// </summary>
    struct FactoryData : IEquatable<FactoryData> {
      public readonly AppLovin sdk;
      public readonly AppLovinCallbacks callbacks;

      public FactoryData(AppLovin sdk, AppLovinCallbacks callbacks) {
        this.sdk = sdk;
        this.callbacks = callbacks;
      }

      public override string ToString() => $"FactoryData(sdk: {sdk}, callbacks: {callbacks})";

      public override int GetHashCode() {
        unchecked {
          var hash = 0;
          hash = hash * 397 ^ (sdk == null ? 0 : sdk.GetHashCode());
          hash = hash * 397 ^ (callbacks == null ? 0 : callbacks.GetHashCode());
          return hash;
        }
      }

      public bool Equals(FactoryData other) => sdk.Equals(other.sdk) && callbacks.Equals(other.callbacks);

      public override bool Equals(object obj) {
        if (obj == null) return false;
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// Java interface proxy for native banner callbacks. Calls arrive in Invoke by method name and
    /// are re-raised as the matching C# event. Only onAdNotReceived carries an argument, read from
    /// args[0] as a string; unknown names go to the base implementation.
    /// </summary>
    class AppLovinBannerListener : BaseAdListener {
      public AppLovinBannerListener() : base(IUNITY_AD_LISTENER) {}

      public event Act<string> adNotReceived;
      public event Action noFill, adClicked, adReceived, adDisplayed, adHidden;

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "onAdReceived": invoke(() => adReceived); break;
          case "onAdDisplayed": invoke(() => adDisplayed); break;
          case "onAdHidden": invoke(() => adHidden); break;
          case "onNoFill": invoke(() => noFill); break;
          case "onAdClicked": invoke(() => adClicked); break;
          case "onAdNotReceived": invoke(() => adNotReceived, (string) args[0]); break;
          default: return base.Invoke(methodName, args);
        }
        // Handled callbacks return null to the Java caller.
        return null;
      }
    }

    /// <summary>
    /// Builds the Java banner object from the position flag and the listener proxy; loading and
    /// showing come from StandardBanner.
    /// </summary>
    class AppLovinBanner : StandardBanner {
      public AppLovinBanner(bool isTopBanner, AppLovinBannerListener bannerListener) : base(
        Droid.javaObject(BANNER, isTopBanner, bannerListener)
      ) {}
    }
  }

  /// <summary>
  /// Receives raw event strings from the native plugin and fans them out to typed events. Every
  /// string is first raised through eventReceived, then matched exactly against the known names. A
  /// string that matches none of them raises nothing further.
  /// </summary>
  public class AppLovinCallbacks : MonoBehaviour {
    public event Action<string> eventReceived;
    public event Action<bool> onInterstitialLoad, onRewardedLoad;
    public event Action onInterstitialDisplayed, onRewardedDisplayed, onAdClicked;
    public event Action onInterstitialHidden, onRewardedHidden;
    public event Action onVideoBegan, onVideoStopped;
    public event Action onRewardApproved, onRewardRejected, onRewardTimeout, onUserClosedEarly;
    public delegate void RewardInfoApproved(int amount, string currency);
    public event RewardInfoApproved onRewardInfoApproved;

    public event Action onBannerDisplayFailed;
    
    [UsedImplicitly]
    void onAppLovinEventReceived(string evt) {
      eventReceived?.Invoke(evt);

      if (evt == "LOADEDINTER") onInterstitialLoad?.Invoke(true);
      else if (evt == "LOADINTERFAILED") onInterstitialLoad?.Invoke(false);
      else if (evt == "LOADEDREWARDED") onRewardedLoad?.Invoke(true);
      else if (evt == "LOADREWARDEDFAILED") onRewardedLoad?.Invoke(false);
      else if (evt == "DISPLAYEDINTER") onInterstitialDisplayed?.Invoke();
      else if (evt == "DISPLAYEDREWARDED") onRewardedDisplayed?.Invoke();
      else if (evt == "CLICKED") onAdClicked?.Invoke();
      else if (evt == "HIDDENINTER") onInterstitialHidden?.Invoke();
      else if (evt == "HIDDENREWARDED") onRewardedHidden?.Invoke();
      else if (evt == "VIDEOBEGAN") onVideoBegan?.Invoke();
      else if (evt == "VIDEOSTOPPED") onVideoStopped?.Invoke();
      else if (evt == "REWARDAPPROVED") onRewardApproved?.Invoke();
      else if (evt == "REWARDREJECTED") onRewardRejected?.Invoke();
      else if (evt == "REWARDTIMEOUT") onRewardTimeout?.Invoke();
      else if (evt == "USERCLOSEDEARLY") onUserClosedEarly?.Invoke();
      else if (evt == "DISPLAYFAILED") onBannerDisplayFailed?.Invoke();
      else if (evt.StartsWith("REWARDINFOAPPROVED")) {
        var split = evt.Split('|');
        var amountE = split[1].parseInt();
        // If the amount is not an integer, only a warning is logged and no reward-info event is
        // raised.
        if (amountE.isLeft) {
          Log.d.warn($"Can't parse amount from '{evt}': {amountE}");
        }
        else {
          var currency = split[2];
          onRewardInfoApproved?.Invoke(amountE.rightValue.get, currency);
        }
      }
    }
  }
}
