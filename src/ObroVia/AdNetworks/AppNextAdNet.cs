/*
 * Registers an Android-only provider whose ads are Java objects created through an adapter
 * package. Init calls the Java bridge's static init, creates one listener each for banner,
 * interstitial and rewarded, and stores them with the config in FactoryData. Because of that,
 * every ad built later attaches to those same listeners. A Ref<bool> flag tracks interstitial and
 * rewarded availability: load callbacks set it, show clears it, and a two-second poll compares it
 * with the Java ready() call to report expiry. AppNextAd wraps the Java ready/load/show calls for
 * both ad kinds.
 */
using System;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;

namespace com.beltelor.ObroVia.AdNetworks {
  class AppNextAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AppNext;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.AppNext, new[] { RuntimePlatform.Android }, initData => {
          var config = initData.cfg.appNext;
          // The Java bridge is initialized before any ad object or listener is created.
          init();
          // Debug-console ads use their own listeners and always log. The banner is always created
          // with false as its position flag, and the video also logs its adWatched results.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            registerBannerDConsole(
              registrar, "banner",
              () => {
                var adListener = new AppnextBannerListener();
                registerLogger("dconsole banner", adListener);
                return new AppnextBanner(false, config.bannerId, adListener);
              }
            );
            registerInterstitialDConsole(
              registrar, "interstitial",
              () => {
                var adListener = new AppNextInterstitialAdListener();
                var ad = new AppNextInterstitial(config.interstitialId, adListener);
                registerLogger("dconsole interstitial", adListener);
                return ad;
              }
            );
            registerInterstitialDConsole(
              registrar, "video",
              () => {
                var adListener = new AppNextRewardedVideoAdListener();
                var ad = new AppNextRewardedVideo(config.incentivizedId, adListener);
                registerLogger("dconsole video", adListener);
                registerLogger("dconsole video", ad);
                return ad;
              }
            );
          };

          // These single listeners are shared by all ads built from this FactoryData, so logging
          // is attached here once, and only when logging is enabled.
          var bannerListener = new AppnextBannerListener();
          var interstitialListener = new AppNextInterstitialAdListener();
          var rewardedListener = new AppNextRewardedVideoAdListener();
          if (ObroVia.adNetworkLogging.value) {
            registerLogger("banner", bannerListener);
            registerLogger("interstitial", interstitialListener);
            registerLogger("rewarded", rewardedListener);
          }
          return createData(new FactoryData(config, interstitialListener, rewardedListener, bannerListener));
        }, (data, type) => {
          var ad = new AppnextBanner(type == BannerCfg.Type.Top, data.cfg.bannerId, data.bannerListener);
          var cacheResult = new Subject<CacheResult>();
          data.bannerListener.onLoaded += () => cacheResult.push(CacheResult.Ad);
          // Only the exact error text "No Ads" counts as NoFill; for example, onError("timeout")
          // pushes Fail.
          data.bannerListener.onError += error => 
            cacheResult.push(error == "No Ads" ? CacheResult.NoFill : CacheResult.Fail);
          return standardBannerFns(AdNetwork.AppNext, ad, cacheResult);
        }, data => {
          var events = new SingleSubscriberAdEventListeners();
          // hasAd starts false. The afterShow callback clears it, so the expiry poll never reports
          // an ad that was just shown as Expired.
          var hasAd = Ref.a(false);
          var interstitial = new AppNextInterstitial(data.cfg.interstitialId, data.interstitialListener, () => hasAd.value = false);
          data.interstitialListener.onAdOpened += events.shown;
          data.interstitialListener.onAdClicked += events.clicked;
          data.interstitialListener.onAdClosed += events.closed;
          // events receives opened, clicked and closed from the shared interstitial listener;
          // readiness reporting comes from registerReporting.
          return standardInterstitialFns(AdNetwork.AppNext, interstitial, registerReporting(data.interstitialListener, () => interstitial.ready, hasAd), events);
        }, data => {
          var hasAd = Ref.a(false);
          // Rewarded ads follow the same hasAd pattern as interstitials, but without
          // shown/clicked/closed event wiring here.
          var rewarded = new AppNextRewardedVideo(data.cfg.incentivizedId, data.rewardedListener, () => hasAd.value = false);
          return standardRewardedFns(AdNetwork.AppNext, rewarded, registerReporting(data.rewardedListener, () => rewarded.ready, hasAd));
        }, null
      );

    /// <summary>
    /// Turns listener callbacks into CacheResult pushes while keeping hasAd in step. A load sets
    /// hasAd true, and no-ads or an error sets it false.
    /// </summary>
    static Subject<CacheResult> registerReporting(
      IAppNextInterstitialAdListener adListener,
      CheckIfHasAdNow check, Ref<bool> hasAd
    ) {
      var cacheResult = new Subject<CacheResult>();
      adListener.onAdLoaded += _ => {
        cacheResult.push(CacheResult.Ad);
        hasAd.value = true;
      };
      adListener.onNoAds += () => {
        cacheResult.push(CacheResult.NoFill);
        hasAd.value = false;
      };
      adListener.onAdError += _ => {
        cacheResult.push(CacheResult.Fail);
        hasAd.value = false;
      };
      // Every two seconds, a loaded ad that check now reports as not ready pushes Expired and
      // clears hasAd, so Expired is pushed once per load. For example, a load at t=0 pushes Ad; if
      // ready() is false at t=4, Expired is pushed and later ticks push nothing.
      ASync.EveryXSeconds(2, () => {
        if (hasAd.value && !check()) {
          cacheResult.push(CacheResult.Expired);
          hasAd.value = false;
        }
        return true;
      });
      return cacheResult;
    }

    static void registerLogger(
      string name, IAppNextInterstitialAdListener adListener
    ) {
      adListener.onAdLoaded += loggerAct<string>(NETWORK, $"{name} {nameof(adListener.onAdLoaded)}");
      adListener.onAdClicked += logger0(NETWORK, $"{name} {nameof(adListener.onAdClicked)}");
      adListener.onAdClosed += logger0(NETWORK, $"{name} {nameof(adListener.onAdClosed)}");
      adListener.onAdOpened += logger0(NETWORK, $"{name} {nameof(adListener.onAdOpened)}");
      adListener.onNoAds += logger0(NETWORK, $"{name} {nameof(adListener.onNoAds)}");
      adListener.onAdError += loggerAct<string>(NETWORK, $"{name} {nameof(adListener.onAdError)}");
    }

    /// <summary>
    /// Reuses the interstitial logger through the base interface, then adds the video-ended event
    /// that only rewarded listeners have.
    /// </summary>
    static void registerLogger(
      string name, IAppNextRewardedVideoAdListener adListener
    ) {
      registerLogger(name, (IAppNextInterstitialAdListener) adListener);
      adListener.onVideoEnded += logger0(NETWORK, $"{name} {nameof(adListener.onVideoEnded)}");
    }

    static void registerLogger(string name, IStandardRewarded ad) => 
      ad.adWatched += logger<bool>(NETWORK, $"{name} {nameof(ad.adWatched)}");

    static void registerLogger(string name, AppnextBannerListener adListener) {
      adListener.onLoaded += logger0(NETWORK, $"{name} {nameof(adListener.onLoaded)}");
      adListener.onClick += logger0(NETWORK, $"{name} {nameof(adListener.onClick)}");
      adListener.onError += loggerAct<string>(NETWORK, $"{name} {nameof(adListener.onError)}");
    }

    public const string PACKAGE = "com.beltelor.appnext_unity_adapter";

    static void init() {
      // The bridge class handle is disposed as soon as the static init call returns.
      using (var bridge = Droid.jc(PACKAGE + ".AppNextAdBridge")) bridge.CallStatic("init");
    }

    struct FactoryData {
      public readonly AppNextCfg cfg;
      public readonly AppNextInterstitialAdListener interstitialListener;
      public readonly AppNextRewardedVideoAdListener rewardedListener;
      public readonly AppnextBannerListener bannerListener;

      public FactoryData(AppNextCfg cfg, AppNextInterstitialAdListener interstitialListener, AppNextRewardedVideoAdListener rewardedListener, AppnextBannerListener bannerListener) {
        this.cfg = cfg;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.bannerListener = bannerListener;
      }
    }
  }

  /// <summary>
  /// Shared wrapper for Java interstitial and rewarded objects. afterShow runs right after the Java
  /// show call returns, not when the ad closes.
  /// </summary>
  public abstract class AppNextAd : Binding, IStandardInterstitial {
    readonly Action afterShow;

    protected AppNextAd(AndroidJavaObject java, Action afterShow = null) : base(java) {
      this.afterShow = afterShow;
    }

    /// <summary>
    /// Tells whether an ad is ready to be shown.
    /// </summary>
    /// <returns><code>true</code> if the ad is ready, <code>false</code> otherwise</returns>
    public bool ready => java.Call<bool>("ready");
    
    public void load() => java.Call("load");

    public void show() {
      java.Call("show");
      afterShow?.Invoke();
    }
  }

  public class AppNextInterstitial : AppNextAd {
    /// <summary>
    /// The Java class's static create method builds the ad from the ad id and the listener proxy.
    /// </summary>
    public AppNextInterstitial(string adId, IAppNextInterstitialAdListener adListener, Action afterShow = null) : base(
      new AndroidJavaClass(AppNextAdNet.PACKAGE + ".AppNextInterstitial").csjo("create", adId, adListener), afterShow
    ) { }
  }

  public class AppNextRewardedVideo : AppNextAd, IStandardRewarded {
    public event Action<bool> adWatched;

    public AppNextRewardedVideo(string adId, IAppNextRewardedVideoAdListener adListener, Action afterShow = null) : base(
      new AndroidJavaClass(AppNextAdNet.PACKAGE + ".AppNextRewardedVideo").csjo("create", adId, adListener),
      afterShow
    ) {
      // Both handlers attach to the listener passed in. A video that ends and then closes raises
      // adWatched(true) followed by adWatched(false).
      adListener.onVideoEnded += () => adWatched?.Invoke(true);
      adListener.onAdClosed += () => adWatched?.Invoke(false);
    }
  }
}
