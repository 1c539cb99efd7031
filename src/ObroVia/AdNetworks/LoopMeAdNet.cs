/*
 * Adds an Android-only ad network to the generic ad provider factory. The init step reads the
 * config, derives targeting and builds one listener per ad kind, then stores them in FactoryData.
 * The banner, interstitial and rewarded setup callbacks read that data and turn the listener
 * events into CacheResult streams and show outcomes. The banner and interstitial wrappers create
 * their Java objects through static calls on the shared bridge class, passing the listener so the
 * Java side can call back. Debug-console entries reuse the same listener objects, so ads created
 * from the console also fire the handlers attached by the setup callbacks.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class LoopMeAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Attaches a logging handler to every listener event except onExpire; the prefix tells which
    /// ad kind produced the line.
    /// </summary>
    static void setupDebugListeners(AdNetwork NETWORK, string prefix, LoopMeAdListener listener) {
      listener.adLoadSucceeded += logger0(NETWORK, $"{prefix} adLoadSucceeded");
      listener.adDismissed += logger0(NETWORK, $"{prefix} adDismissed");
      listener.adDisplayed += logger0(NETWORK, $"{prefix} adDisplayed");
      listener.adInteraction += logger0(NETWORK, $"{prefix} adInteraction");
      // adLoadFailed carries a status message, so it calls log directly to include that message
      // instead of using logger0.
      listener.adLoadFailed += message => log(NETWORK, $"{prefix} adLoadFailed", message);
      listener.adRewardActionCompleted += logger0(NETWORK, $"{prefix} adRewardActionCompleted");
      listener.userLeftApplication += logger0(NETWORK, $"{prefix} userLeftApplication");
    }

    /// <summary>
    /// Holds the state built once by the init step and passed to each setup callback, so each ad
    /// kind keeps one listener instance for the provider's lifetime.
    /// </summary>
    struct FactoryData {
      public readonly LoopMeAdListener bannerListener, interstitialListener, rewardedListener;
      public readonly Option<Gender> gender;
      public readonly Option<int> yearOfBirth;
      public readonly LoopMeCfg cfg;
      public FactoryData(
        LoopMeAdListener bannerListener, LoopMeAdListener interstitialListener, 
        LoopMeAdListener rewardedListener, LoopMeCfg cfg, 
        Option<Gender> gender, Option<int> yearOfBirth
      ) {
        this.bannerListener = bannerListener; this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener; this.cfg = cfg; 
        this.gender = gender; this.yearOfBirth = yearOfBirth;
      }
    }

    public static AdNetworkProvider.IFactory factory(AdNetwork NETWORK, Fn<LORVARELConfig, LoopMeCfg> getCfg) =>
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] {RuntimePlatform.Android},
        initData => {
          var cfg = getCfg(initData.cfg);
          // Year of birth is approximated as the current year minus the age: an age of 30 gives
          // the current year minus 30. With no age, the option stays empty.
          var yearOfBirthOpt = initData.deps.targetingData.age.map(age => DateTime.Now.Year - age.value.toIntClamped());
          var genderOpt = initData.deps.targetingData.gender;
          
          var bannerListener = new LoopMeAdListener();
          var interstitialListener = new LoopMeAdListener();
          var rewardedListener = new LoopMeAdListener();
          // The flag is read once here, so changing it later does not add or remove logging on
          // these listeners.
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners(NETWORK, "banner", bannerListener);
            setupDebugListeners(NETWORK, "interstitial", interstitialListener);
            setupDebugListeners(NETWORK, "rewarded", rewardedListener);
          }

          // Runs on every console show and makes a new Ref each time, so the top-banner toggle
          // starts at false whenever the console opens.
          DConsole.instance.onShow += dc => {
            var c = dc.registrarFor(NETWORK.ToString());
            var isTopBanner = Ref.a(false);
            c.registerToggle("top banner", isTopBanner);

            // isTopBanner.value is read when the lambda runs, so flipping the toggle affects only
            // banners created afterwards.
            registerBannerDConsole(c, "banner", 
              () => new LoopMeBanner(cfg.bannerAppKey, isTopBanner.value, genderOpt, yearOfBirthOpt, bannerListener)
            );

            registerInterstitialDConsole(c, "interstitial", 
              () => new LoopMeInterstitial(cfg.interstitialAppKey, interstitialListener)
            );

            // Rewarded ads use the interstitial wrapper with the rewarded app key and their own
            // listener.
            registerInterstitialDConsole(c, "rewarded",
              () => new LoopMeInterstitial(cfg.rewardedAppKey, rewardedListener)
            );
          };

          return createData(new FactoryData(
            bannerListener: bannerListener, interstitialListener: interstitialListener, rewardedListener: rewardedListener, 
            cfg: cfg, gender: genderOpt, yearOfBirth: yearOfBirthOpt
          ));
        },
        setupBanners: (data, type) => {
          var listener = data.bannerListener;
          var c = new LoopMeBanner(
            bannerAppKey: data.cfg.bannerAppKey, isTopBanner: type == BannerCfg.Type.Top, 
            gender: data.gender, yearOfBirth: data.yearOfBirth, 
            listener: listener
          );
          // Maps the banner listener's load success and failure onto CacheResult values for
          // standardBannerFns.
          var bannerLoaded = new Subject<CacheResult>();
          listener.adLoadSucceeded += () => bannerLoaded.push(CacheResult.Ad);
          listener.adLoadFailed += _ => bannerLoaded.push(CacheResult.Fail);
          return standardBannerFns(NETWORK, c, bannerLoaded);
        },
        setupInterstitials: data => {
          var cacheResult = new Subject<CacheResult>();
          var interstitial = new LoopMeInterstitial(data.cfg.interstitialAppKey, data.interstitialListener);
          // Load failure, success and expiry each become a CacheResult, so the cache state follows
          // the Java side's reports.
          data.interstitialListener.adLoadFailed += _ => cacheResult.push(CacheResult.Fail);
          data.interstitialListener.adLoadSucceeded += () => cacheResult.push(CacheResult.Ad);
          data.interstitialListener.onExpire += () => cacheResult.push(CacheResult.Expired);
          // Display, interaction and dismissal events are forwarded to this object, and
          // standardInterstitialFns receives it for the show lifecycle.
          var eventListeners = new SingleSubscriberAdEventListeners();
          data.interstitialListener.adDisplayed += eventListeners.shown;
          data.interstitialListener.adInteraction += eventListeners.clicked;
          data.interstitialListener.adDismissed += eventListeners.closed;
          return standardInterstitialFns(NETWORK, interstitial, cacheResult, eventListeners);
        },
        setupRewarded: data => {
          var rewarded = new LoopMeInterstitial(data.cfg.rewardedAppKey, data.rewardedListener);
          var onAvailabilityChange = new Subject<CacheResult>();
          data.rewardedListener.adLoadSucceeded += () => onAvailabilityChange.push(CacheResult.Ad);
          data.rewardedListener.adLoadFailed += _ => onAvailabilityChange.push(CacheResult.Fail);
          data.rewardedListener.onExpire += () => onAvailabilityChange.push(CacheResult.Expired);
          return rewardedFns(NETWORK, 
            cache: () => rewarded.load(),
            show: () => Future<bool>.async((p, f) => {
              // Whichever event arrives first decides the result: a completed reward action gives
              // true, and a dismissal before it gives false.
              void adSucceeded() => p.tryComplete(true);
              void adFailed() => p.tryComplete(false);
              data.rewardedListener.adDismissed += adFailed;
              data.rewardedListener.adRewardActionCompleted += adSucceeded;
              // The handlers come off the shared listener once the future completes, so later
              // shows do not reach this promise.
              f.onComplete(_ => {
                data.rewardedListener.adDismissed -= adFailed;
                data.rewardedListener.adRewardActionCompleted -= adSucceeded;
              });
              // show is called only after subscribing, so callbacks raised during showing are not
              // missed.
              rewarded.show();
            }),
            cacheResult: onAvailabilityChange,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(() => rewarded.ready)
          );
        }
      );
  }

  /// <summary>
  /// Passes the interface name to BaseAdListener. The on* callbacks carry UsedImplicitly because no
  /// C# code calls them. Each one raises its matching event through invoke.
  /// </summary>
  public class LoopMeAdListener : BaseAdListener {
    public LoopMeAdListener() : base("com.lorvarel.loopme.IUnityAdListener") {}
    public event Action adRewardActionCompleted;
    public event Action adDisplayed;
    public event Action adDismissed;
    public event Action adInteraction;
    public event Action adLoadSucceeded;
    public event Action userLeftApplication;
    public event Action onExpire;
    public event Act<string> adLoadFailed;

    [UsedImplicitly] void onAdRewardActionCompleted() => invoke(() => adRewardActionCompleted);
    [UsedImplicitly] void onAdDisplayed() => invoke(() => adDisplayed);
    [UsedImplicitly] void onAdDismissed() => invoke(() => adDismissed);
    [UsedImplicitly] void onAdInteraction() => invoke(() => adInteraction);
    [UsedImplicitly] void onAdLoadSucceeded() => invoke(() => adLoadSucceeded);
    /// <summary>
    /// This is the only callback with a payload, and the status message is passed on to
    /// adLoadFailed handlers.
    /// </summary>
    [UsedImplicitly] void onAdLoadFailed(string statusMessage) => invoke(() => adLoadFailed, statusMessage);
    [UsedImplicitly] void onUserLeftApplication() => invoke(() => userLeftApplication);
    [UsedImplicitly] void onAdExpire() => invoke(() => onExpire);
  }

  public static class LoopMeBridge {
    /// <summary>
    /// One Java class handle shared by both wrappers and created when LoopMeBridge is first
    /// accessed.
    /// </summary>
    public static readonly AndroidJavaClass klass = new AndroidJavaClass("com.lorvarel.loopme.UnityBridge");
  }

  public class LoopMeBanner : StandardBanner {
    /// <summary>
    /// The optional targeting is turned into Java objects: gender through toJava, and year of birth
    /// as a boxed Integer, or null when absent. For example, a year of birth of 1990 becomes an
    /// Integer holding 1990.
    /// </summary>
    public LoopMeBanner(
      string bannerAppKey, bool isTopBanner,
      Option<Gender> gender, Option<int> yearOfBirth,
      LoopMeAdListener listener
    ) : base(Droid.csjo(
      LoopMeBridge.klass, "createBanner", new object[] {
        bannerAppKey, isTopBanner,
        AdTargetingExts.toJava(gender),
        yearOfBirth.fold<AndroidJavaObject>((AndroidJavaObject) null, _ => (AndroidJavaObject) new Integer(_)),
        listener
      }
    )) { }
  }

  public class LoopMeInterstitial : StandardInterstitial {
    /// <summary>
    /// The app key and listener go to createInterstitial; rewarded ads are created through this
    /// same call.
    /// </summary>
    public LoopMeInterstitial(
      string appKey, LoopMeAdListener listener 
    ) : base(Droid.csjo(LoopMeBridge.klass, "createInterstitial", new object[] {appKey, listener})) { }
  }
}
