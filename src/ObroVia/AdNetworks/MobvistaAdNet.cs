/*
 * Builds two Android ad network provider factories on top of a generated Java binding. One serves
 * standard interstitials and rewarded video; the other shows a rewarded-video unit through the
 * interstitial interface. Both initialise the SDK through MobvistaBinding, whose static flag lets
 * only the first init reach Java. Each setup then creates a listener proxy, turns its load
 * callbacks into a CacheResult stream and its show, click and close callbacks into
 * SingleSubscriberAdEventListeners, and hands these to the shared helpers. The proxies receive
 * Java callbacks by method name in invokeOnMain and raise them again as C# events.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.ObroVia.ObroVia;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.ObroVia.AdNetworks {
  class MobvistaAdNet : AdNetworkProviderHelpers {
    const string JAVA_MODULE = "mobvista";

    static AdNetworkProvider.IFactory createFactory(AdNetwork network) =>
      new AdNetworkProvider.Factory<FactoryData>(
        network, new []{RuntimePlatform.Android},
        initData => {
          var cfg = initData.cfg.mobvista;
          // After the first call this does nothing, so both factories can call it; ids passed in
          // any later call are ignored.
          MobvistaBinding.init(cfg.appId, cfg.apiKey);
          return createData(new FactoryData(cfg));
        },
        setupInterstitials: data => {
          // The proxy is created first because the binding needs it to build the Java ad object.
          // Handlers are attached afterwards, and a callback raised before they are attached finds
          // a null event, which the ?.Invoke in invokeOnMain skips.
          var jl = new InterstitialListenerProxy();
          // Delegates run in subscription order, so the log line for each callback comes before
          // the handlers added below.
          if (adNetworkLogging.value) jl.registerLogger($"{network}|interstitial|", Log.d);
          var iface = MobvistaBinding.interstitial(data.cfg.interstitialId, jl); 
          
          // Each load success or failure pushes exactly one value; showing does not touch this
          // stream.
          var cacheResult = new Subject<CacheResult>();
          jl.onInterstitialLoadSuccess += () => cacheResult.push(CacheResult.Ad);
          jl.onInterstitialLoadFail += _ => cacheResult.push(CacheResult.Fail);
          
          // Only click, close and show success are routed to the listeners; onInterstitialShowFail
          // has no handler here apart from the logger.
          var listeners = new SingleSubscriberAdEventListeners();
          jl.onInterstitialAdClick += listeners.clicked;
          jl.onInterstitialClosed += listeners.closed;
          jl.onInterstitialShowSuccess += listeners.shown;
        
          return standardInterstitialFns(
            network, iface, cacheResult, listeners
          );
        },
        setupRewarded: data => {
          var jl = new RewardedListenerProxy();
          if (adNetworkLogging.value) jl.registerLogger($"{network}|rewarded|", Log.d);
          var rewarded = MobvistaBinding.rewarded(data.cfg.rewardedId, jl);
          var cacheResult = new Subject<CacheResult>();
          jl.onVideoLoadSuccess += _ => cacheResult.push(CacheResult.Ad);
          jl.onVideoLoadFail += _ => cacheResult.push(CacheResult.Fail);
          return rewardedFns(
            network, rewarded.load,
            () => Future<bool>.async((f,p) => {
              void onAdClose(bool isCompleteView, string _, float __) => f.tryComplete(isCompleteView);
              void onShowFail(string _) => f.tryComplete(false);
              jl.onAdClose += onAdClose;
              jl.onShowFail += onShowFail;
              // Removing the handlers on completion stops them piling up across shows and stops a
              // later callback from resolving an old future.
              p.onComplete(_ => {
                jl.onAdClose -= onAdClose;
                jl.onShowFail -= onShowFail;
              });
              // show runs only after both handlers are attached, so a close or failure raised
              // during the call is still caught.
              rewarded.show();
            }),
            cacheResult,
            some<CheckIfHasAdNow>(() => rewarded.ready)
          );
        }
      );

    /// <summary>
    /// Uses the same init path but sets up only interstitials, backed by the rewarded binding with
    /// interstitialVideoId. The reward name and amount from onAdClose are dropped.
    /// </summary>
    static AdNetworkProvider.IFactory createVideoFactory(AdNetwork network) =>
      new AdNetworkProvider.Factory<FactoryData>(
        network, new []{RuntimePlatform.Android},
        initData => {
          var cfg = initData.cfg.mobvista;
          MobvistaBinding.init(cfg.appId, cfg.apiKey);
          return createData(new FactoryData(cfg));
        },
        setupInterstitials: data => {
          var jl = new RewardedListenerProxy();
          if (adNetworkLogging.value) jl.registerLogger($"{network}|interstitial|", Log.d);
          var iface = MobvistaBinding.rewarded(data.cfg.interstitialVideoId, jl); 
          
          var cacheResult = new Subject<CacheResult>();
          jl.onVideoLoadSuccess += _ => cacheResult.push(CacheResult.Ad);
          jl.onVideoLoadFail += _ => cacheResult.push(CacheResult.Fail);

          var listeners = new SingleSubscriberAdEventListeners();
          // Rewarded callbacks carry arguments that the interstitial listeners do not take, so
          // these lambdas discard them.
          jl.onVideoAdClicked += _ => listeners.clicked();
          jl.onAdClose += (_, __, ___) => listeners.closed();
          jl.onAdShow += listeners.shown;
        
          return standardInterstitialFns(
            network, iface, cacheResult, listeners
          );
        }
      );

    /// <summary>
    /// Both factories are built when the type initialises; MobvistaBinding is not touched until a
    /// factory's init delegate runs.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory 
      factory = createFactory(AdNetwork.Mobvista),
      factoryVideo = createVideoFactory(AdNetwork.MobvistaVideo);

    /// <summary>
    /// A value wrapper around the config: equality and the hash both delegate to cfg.
    /// </summary>
    class FactoryData : IEquatable<FactoryData> {
      public readonly MobvistaCfg cfg;

      public FactoryData(MobvistaCfg cfg) {
        this.cfg = cfg;
      }

      public override string ToString() => $"FactoryData(cfg: {cfg})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          // With one field this equals cfg's hash: 0*397 is 0, and 0 ^ h gives h.
          hashCode = (hashCode*397) ^ cfg.GetHashCode();
          return hashCode;
        }
      }

      public bool Equals(FactoryData other) => cfg.Equals(other.cfg);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      /// <summary>
      /// Static object.Equals returns true for the same reference and false when only one side is
      /// null; otherwise it calls the override.
      /// </summary>
      public static bool operator ==(FactoryData left, FactoryData right) => Equals(left, right);

      public static bool operator !=(FactoryData left, FactoryData right) => !Equals(left, right);
    }

    static class MobvistaBinding {
      /// <summary>
      /// This flag is process-wide and never reset, so the Java _init runs at most once.
      /// </summary>
      private static bool inited;
      /// <summary>
      /// The Java class is looked up when MobvistaBinding is first used.
      /// </summary>
      private static AndroidJavaClass jc = new AndroidJavaClass(
        "com.generated.mobvista.MobvistaBinding"
      );

      public static void init(string appId, string appKey) {
        if (inited) return;
        inited = true;
        // The flag is set before the Java call, so if _init throws it is not tried again.
        _init(AndroidActivity.appContext.java, appId, appKey);
      }

      private static void _init(AndroidJavaObject context, string appId, string appKey) {
        jc.CallStatic("_init", context, appId, appKey);
      }

      /// <summary>
      /// Ad objects are created with the current activity, whereas init uses the application
      /// context.
      /// </summary>
      public static StandardInterstitial interstitial(string unitId, InterstitialListenerProxy listener) =>
        new StandardInterstitial(_interstitial(AndroidActivity.current.java, unitId, listener));

      private static AndroidJavaObject _interstitial(
        AndroidJavaObject activity, string unitId, AndroidJavaProxy listener
      ) => jc.CallStatic<AndroidJavaObject>("_interstitial", activity, unitId, listener);

      /// <summary>
      /// The rewarded object is wrapped in StandardInterstitial too, so both ad kinds share one
      /// wrapper type.
      /// </summary>
      public static StandardInterstitial rewarded(string unitId, RewardedListenerProxy listener) =>
        new StandardInterstitial(_rewarded(AndroidActivity.current.java, unitId, listener));

      private static AndroidJavaObject _rewarded(
        AndroidJavaObject activity, string unitId, AndroidJavaProxy listener
      ) => jc.CallStatic<AndroidJavaObject>("_rewarded", activity, unitId, listener);
    }

    /// <summary>
    /// The signatures here list the callbacks that the invokeOnMain switches below dispatch, with
    /// their argument order.
    /// </summary>
    private interface InterstitialListener {
      void onInterstitialLoadSuccess();
      void onInterstitialLoadFail(string errorMsg);
      void onInterstitialShowSuccess();
      void onInterstitialShowFail(string errorMsg);
      void onInterstitialClosed();
      void onInterstitialAdClick();
    }

    private interface RewardedListener {
      void onVideoLoadSuccess(string unitId);
      void onVideoLoadFail(string errorMsg);
      void onShowFail(string errorMsg);
      void onAdShow();
      void onAdClose(bool isCompleteView, string rewardName, float rewardAmout);
      void onVideoAdClicked(string unitId);
    }

    public class InterstitialListenerProxy : JavaListenerProxy {
      public event Action
        onInterstitialLoadSuccess,
        onInterstitialShowSuccess,
        onInterstitialClosed,
        onInterstitialAdClick;
      
      public event Action<string>
        onInterstitialLoadFail,
        onInterstitialShowFail;

      public InterstitialListenerProxy() : base(
        "com.generated.mobvista.InterstitialListener"
      ) {}

      /// <summary>
      /// Java callbacks arrive as a method name with boxed args. Each case casts the args to its
      /// declared types, and any unlisted name goes to the base handler.
      /// </summary>
      protected override void invokeOnMain(string methodName, object[] args) {
        switch(methodName) {
          case "onInterstitialLoadSuccess":
            onInterstitialLoadSuccess?.Invoke();
            break;
          case "onInterstitialLoadFail":
            onInterstitialLoadFail?.Invoke((string) args[0]);
            break;
          case "onInterstitialShowSuccess":
            onInterstitialShowSuccess?.Invoke();
            break;
          case "onInterstitialShowFail":
            onInterstitialShowFail?.Invoke((string) args[0]);
            break;
          case "onInterstitialClosed":
            onInterstitialClosed?.Invoke();
            break;
          case "onInterstitialAdClick":
            onInterstitialAdClick?.Invoke();
            break;
          default: base.invokeOnMain(methodName, args);  break;
        }
      }

      /// <summary>
      /// These handlers are added alongside any others and are never removed, so calling this twice
      /// logs each callback twice.
      /// </summary>
      public void registerLogger(string prefix, ILog log) {
        onInterstitialLoadSuccess += () => log.debug($"{prefix}onInterstitialLoadSuccess()");
        onInterstitialLoadFail += errorMsg => log.debug($"{prefix}onInterstitialLoadFail({errorMsg})");
        onInterstitialShowSuccess += () => log.debug($"{prefix}onInterstitialShowSuccess()");
        onInterstitialShowFail += errorMsg => log.debug($"{prefix}onInterstitialShowFail({errorMsg})");
        onInterstitialClosed += () => log.debug($"{prefix}onInterstitialClosed()");
        onInterstitialAdClick += () => log.debug($"{prefix}onInterstitialAdClick()");
      }
    }

    public class RewardedListenerProxy : JavaListenerProxy {
      public event Action<string>
        onVideoLoadSuccess,
        onVideoLoadFail,
        onShowFail,
        onVideoAdClicked;

      public event Action 
        onAdShow;

      public event Action<bool, string, float>
        onAdClose;

      public RewardedListenerProxy() : base(
        "com.generated.mobvista.RewardedListener"
      ) {}

      protected override void invokeOnMain(string methodName, object[] args) {
        switch(methodName) {
          case "onVideoLoadSuccess":
            onVideoLoadSuccess?.Invoke((string) args[0]);
            break;
          case "onVideoLoadFail":
            onVideoLoadFail?.Invoke((string) args[0]);
            break;
          case "onShowFail":
            onShowFail?.Invoke((string) args[0]);
            break;
          case "onAdShow":
            onAdShow?.Invoke();
            break;
          case "onAdClose":
            // The argument order follows onAdClose(isCompleteView, rewardName, rewardAmout). The
            // casts unbox, so a value of any other boxed type throws InvalidCastException.
            onAdClose?.Invoke((bool) args[0], (string) args[1], (float) args[2]);
            break;
          case "onVideoAdClicked":
            onVideoAdClicked?.Invoke((string) args[0]);
            break;
          default: base.invokeOnMain(methodName, args);  break;
        }
      }

      /// <summary>
      /// Like the interstitial logger, this adds permanent handlers, so repeated calls produce
      /// duplicate log lines.
      /// </summary>
      public void registerLogger(string prefix, ILog log) {
        onVideoLoadSuccess += unitId => log.debug($"{prefix}onVideoLoadSuccess({unitId})");
        onVideoLoadFail += errorMsg => log.debug($"{prefix}onVideoLoadFail({errorMsg})");
        onShowFail += errorMsg => log.debug($"{prefix}onShowFail({errorMsg})");
        onAdShow += () => log.debug($"{prefix}onAdShow()");
        onAdClose += (isCompleteView, rewardName, rewardAmout) => log.debug($"{prefix}onAdClose({isCompleteView}, {rewardName}, {rewardAmout})");
        onVideoAdClicked += unitId => log.debug($"{prefix}onVideoAdClicked({unitId})");
      }
    }
  }
}
