/*
 * Connects an Android ad wrapper to the ad provider framework. Listener classes turn Java
 * callbacks into C# events, and Banner, Interstitial and Rewarded wrap the Java classes named by
 * the PATH constants. The factory's initializer creates one listener per ad type and attaches
 * logging when it is enabled. It then passes the app id and targeting data to the Java bridge and
 * adds test buttons to the debug console. The setup functions reuse those same listeners to build
 * the live ads, turning adReceived and adNotReceived into a CacheResult stream and rewarded
 * callbacks into an adWatched result.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Configuration;

namespace com.beltelor.ObroVia.AdNetworks {
  internal class RevMobAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// createCacheResults and tryRegisterLogging take this shared interface, so both listener
    /// classes work with them.
    /// </summary>
    public interface IAdListener {
      event Action adReceived, adDisplayed, adDismissed, adClicked;
      event Act<string> adNotReceived, adFailed;
    }

    public interface IRewardedAdListener : IAdListener {
      event Action rewardedVideoCompleted;
    }

    public class AdListener : BaseAdListener, IAdListener {
      /// <summary>
      /// The base argument names the Java interface whose callbacks arrive at the on* methods
      /// below.
      /// </summary>
      public AdListener() : base(IUNITY_AD_LISTENER) {}

      public event Action adReceived, adDisplayed, adDismissed, adClicked;
      public event Act<string> adNotReceived, adFailed;

      [UsedImplicitly] void onAdReceived() { invoke(() => adReceived); }
      [UsedImplicitly] void onAdDisplayed() { invoke(() => adDisplayed); }
      [UsedImplicitly] void onAdDismissed() { invoke(() => adDismissed); }
      [UsedImplicitly] void onAdClicked() { invoke(() => adClicked); }
      [UsedImplicitly] void onAdNotReceived(string msg) { invoke(() => adNotReceived, msg); }
      [UsedImplicitly] void onAdFailed(string msg) { invoke(() => adFailed, msg); }
    }

    /// <summary>
    /// This class repeats AdListener's events rather than deriving from it, because AdListener's
    /// only constructor passes a fixed interface name to base.
    /// </summary>
    public class RewardedAdListener : BaseAdListener, IRewardedAdListener {
      public RewardedAdListener() : base(IUNITY_REWARDED_AD_LISTENER) {}

      public event Action adReceived, adDisplayed, adDismissed, adClicked;
      public event Act<string> adNotReceived, adFailed;

      [UsedImplicitly] void onAdReceived() { invoke(() => adReceived); }
      [UsedImplicitly] void onAdDisplayed() { invoke(() => adDisplayed); }
      [UsedImplicitly] void onAdDismissed() { invoke(() => adDismissed); }
      [UsedImplicitly] void onAdClicked() { invoke(() => adClicked); }
      [UsedImplicitly] void onAdNotReceived(string msg) { invoke(() => adNotReceived, msg); }
      [UsedImplicitly] void onAdFailed(string msg) { invoke(() => adFailed, msg); }

      public event Action rewardedVideoCompleted;

      /// <summary>
      /// This is the only callback that reports a finished rewarded video.
      /// </summary>
      [UsedImplicitly] void onRewardedVideoCompleted() { invoke(() => rewardedVideoCompleted); }
    }

    public static class Bridge {
      /// <summary>
      /// The Java class is looked up when this static class is first used, so init must be called
      /// before the setters below.
      /// </summary>
      public static readonly AndroidJavaClass klass = new AndroidJavaClass(BRIDGE);

      public static void init(string appId) {
        klass.CallStatic("init", appId);
      }

      public static void setUserGender(Gender gender) =>
        klass.CallStatic("setUserGender", gender.toJava());

      public static void setUserAgeRangeMin(Age age) =>
        klass.CallStatic("setUserAgeRangeMin", age.toJava());

      public enum LogLevel {
        NONE = 0, ERROR = 1, DEBUG = 2,
      }
    }

    public class Banner : StandardBanner {
      /// <summary>
      /// The arguments go to the Java constructor by position, so their order and types must match
      /// its signature.
      /// </summary>
      public Banner(
        string placementId, bool isTopBanner, float bannerWidthPercentage,
        float bannerHeightPercentage, AdListener listener
      ) : base(
          new AndroidJavaObject(
            BANNER, placementId, isTopBanner, bannerWidthPercentage,
            bannerHeightPercentage, listener
          )
        ) {}
    }

    public class Interstitial : StandardInterstitial {
      public Interstitial(string placementId, AdListener listener) : base(
        new AndroidJavaObject(INTERSTITIAL, placementId, listener)
      ) {}
    }

    public class Rewarded : StandardInterstitial, IStandardRewarded {
      public Rewarded(string placementId, RewardedAdListener listener) : base(
        new AndroidJavaObject(REWARDED, placementId, listener)
      ) {
        // A failure or a dismissal maps to false and a finished video maps to true. These handlers
        // stay on the shared listener for as long as the listener lives.
        listener.adFailed += _ => adWatched?.Invoke(false);
        listener.rewardedVideoCompleted += () => adWatched?.Invoke(true);
        listener.adDismissed += () => adWatched?.Invoke(false);
      }

      public event Action<bool> adWatched;
    }

    const AdNetwork NETWORK = AdNetwork.RevMob;
    /// <summary>
    /// Each name must match a class or interface in the Java wrapper package, or the JNI lookups
    /// fail.
    /// </summary>
    public const string PATH = "com.beltelor.revmob_wrapper",
      BRIDGE = PATH + ".UnityBridge",
      IUNITY_AD_LISTENER = PATH + ".IUnityAdListener",
      IUNITY_REWARDED_AD_LISTENER = PATH + ".rewarded.IUnityRewardedAdListener",
      BANNER = PATH + ".banner.Banner",
      INTERSTITIAL = PATH + ".interstitial.Interstitial",
      REWARDED = PATH + ".rewarded.Rewarded";

    /// <summary>
    /// Carries the config and the listeners made by the initializer into each setup function, so
    /// live ads and console test ads share the same listeners.
    /// </summary>
    internal struct RevMobFactoryData {
      public readonly RevMobCfg config;
      public readonly AdListener bannerListener;
      public readonly AdListener interstitialListener;
      public readonly RewardedAdListener rewardedListener;

      public RevMobFactoryData(RevMobCfg config, AdListener bannerListener, AdListener interstitialListener, RewardedAdListener rewardedListener) {
        this.config = config;
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
      }
    }

    public static readonly AdNetworkProvider.Factory<RevMobFactoryData> factory =
      new AdNetworkProvider.Factory<RevMobFactoryData>(
        NETWORK, supportedPlatforms: new[] { RuntimePlatform.Android },
        initializer: initData => {
          var config = initData.cfg.revmob;
          var targetingData = initData.deps.targetingData;
          var bannerListener = new AdListener();
          var interstitialListener = new AdListener();
          var rewardedListener = new RewardedAdListener();

          // Logging is attached only if the flag is on at this moment; turning it on later has no
          // effect on these listeners.
          tryRegisterLogging("banner", bannerListener);
          tryRegisterLogging("interstitial", interstitialListener);
          tryRegisterLogging(rewardedListener);

          // The bridge is initialized with the app id before the targeting setters run. Each
          // foreach over an Option runs its body only when a value is present.
          Bridge.init(config.appId);
          foreach (var gender in targetingData.gender) {
            Bridge.setUserGender(gender);
          }
          
          foreach (var age in targetingData.age) {
            Bridge.setUserAgeRangeMin(age);
          }
          
          // The handler runs each time the console is shown. isTopBanner is captured fresh and
          // starts false on each showing.
          DConsole.instance.onShow += dc => {
            var logger = dc.registrarFor(NETWORK.ToString());
            
            var isTopBanner = false;
            // Each value in DConsole.bools gets a button that sets isTopBanner. The banner button
            // below reads it only when pressed, so the last choice applies.
            foreach (var topBanner in DConsole.bools) {
              logger.register($"top banner={topBanner}", () => { isTopBanner = topBanner; });
            }
            
            registerBannerDConsole(logger, "banner", () => 
              new Banner(config.bannerPlacementId, isTopBanner, config.bannerWidthPercentage,
              config.bannerHeightPercentage, bannerListener));
            
            registerInterstitialDConsole(logger, "interstitial", () => 
              new Interstitial(config.interstitialPlacementId, interstitialListener));
            
            // The rewarded ad uses the interstitial console helper, since Rewarded derives from
            // StandardInterstitial.
            registerInterstitialDConsole(logger, "rewarded", () => 
              new Rewarded(config.rewardedPlacementId, rewardedListener));
          };

          return createData(new RevMobFactoryData(config, bannerListener, interstitialListener, rewardedListener));
        }, setupBanners: (data, type) => {
          var network = AdNetwork.RevMob;
          var placementId = data.config.bannerPlacementId;
          // Only the Top type gives a top banner; any other type gives false.
          var isTopBanner = type == BannerCfg.Type.Top;
          var listener = data.bannerListener;
          // The banner's cache results come from the same listener the console banners use, so
          // console banners also push to this stream.
          return standardBannerFns(
            network, new Banner(
            placementId, isTopBanner, data.config.bannerWidthPercentage, data.config.bannerHeightPercentage, listener
          ), createCacheResults(data.bannerListener)
          );
        },
        setupInterstitials: data => {
          var listener = data.interstitialListener;
          // The Java display, click and dismiss events are mapped to shown, clicked and closed on
          // the event listeners passed to the interstitial.
          var evtListeners = new SingleSubscriberAdEventListeners();
          listener.adDisplayed += evtListeners.shown;
          listener.adClicked += evtListeners.clicked;
          listener.adDismissed += evtListeners.closed;
          return standardInterstitialFns(
            NETWORK, new Interstitial(data.config.interstitialPlacementId, listener),
            createCacheResults(listener), evtListeners
          );
        },
        setupRewarded: data =>
          standardRewardedFns(NETWORK, new Rewarded(data.config.rewardedPlacementId, data.rewardedListener), createCacheResults(data.rewardedListener))
      );

    /// <summary>
    /// A new subject is created on each call, and each call adds two more handlers to the listener.
    /// Only adReceived and adNotReceived produce results; adFailed pushes nothing.
    /// </summary>
    private static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(IAdListener listener) {
      var sub = new Subject<CacheResult>();
      listener.adReceived += () => sub.push(CacheResult.Ad);
      listener.adNotReceived += _ => sub.push(CacheResult.Fail);
      return sub;
    }

    private static void tryRegisterLogging(string type, IAdListener listener) {
      // The flag is read once, when this method runs.
      if (! ObroVia.adNetworkLogging.value) return;
      listener.adReceived += logger0(NETWORK, $"{type}|{nameof(listener.adReceived)}");
      listener.adNotReceived += loggerAct<string>(NETWORK, $"{type}|{nameof(listener.adNotReceived)}");
      listener.adClicked += logger0(NETWORK, $"{type}|{nameof(listener.adClicked)}");
      listener.adDismissed += logger0(NETWORK, $"{type}|{nameof(listener.adDismissed)}");
      listener.adDisplayed += logger0(NETWORK, $"{type}|{nameof(listener.adDisplayed)}");
      listener.adFailed += loggerAct<string>(NETWORK, $"{type}|{nameof(listener.adFailed)}");
    }

    /// <summary>
    /// Adds the base six log handlers with the "rewarded" prefix, then adds one more for
    /// rewardedVideoCompleted.
    /// </summary>
    private static void tryRegisterLogging(IRewardedAdListener listener) {
      if (! ObroVia.adNetworkLogging.value) return;
      tryRegisterLogging("rewarded", listener);
      listener.rewardedVideoCompleted += logger0(NETWORK, $"rewarded|{nameof(listener.rewardedVideoCompleted)}");
    }
  }
}
