/*
 * Wraps the YouAPPi Android bridge as an ad network provider that offers interstitial and rewarded
 * ads. The factory's init step calls Bridge.init once with the configured app token, which yields
 * a shared future of the Java init handle. It also creates one interstitial listener and one
 * rewarded listener that the cache-result streams, the show callbacks and the debug console
 * entries all reuse. Java callbacks reach C# through each listener's Invoke override, which
 * matches the method name to a C# event and hands unknown names up the listener class chain. Ad
 * objects are built only once the init future resolves, by mapping over it.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.fns;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;
using CacheResult = com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers.CacheResult;

namespace com.beltelor.ObroVia.AdNetworks {
  public class YouAPPiAdNet : AdNetworkProviderHelpers {
    // bridge name
    public const string PATH = "com.lorvarel.youappi_bridge";

    // java classes
    public const string BRIDGE = PATH + ".YouAppiBridge";
    public const string INTERSTITIAL = PATH + ".Interstitial.Interstitial";
    public const string IINTERSTITIAL_LISTENER = PATH + ".Interstitial.IInterstitialListener";
    public const string INTERSTITIAL_VIDEO = PATH + ".InterstitialVideo.InterstitialVideo";
    public const string IINTERSTITIAL_VIDEO_LISTENER = PATH + ".InterstitialVideo.IInterstitialVideoListener";
    public const string REWARDED = PATH + ".Rewarded.Rewarded";
    public const string IREWARDED_LISTENER = PATH + ".Rewarded.IRewardedListener";
    public const string ILOGGING_LISTENER = PATH + ".ILoggingListener";

    // ads ids
    public const string INTERSTIAL_AD_UNIT_ID = "default_interstitial_ad";
    public const string INTERSTIAL_VIDEO_AD_UNIT_ID = "default_interstitial_video_ad";
    public const string REWARDED_VIDEO_AD_UNIT_ID = "default_rewarded_ad";
    public const AdNetwork NETWORK = AdNetwork.YouAPPi;

    /// <summary>
    /// Read on every access, but the factory checks it only once during init, so turning logging on
    /// later adds no loggers to listeners that already exist.
    /// </summary>
    public static bool isLoggingEnabled => ObroVia.adNetworkLogging.value;

    #region Event handlers
    /// <summary>
    /// Attaches a named logger to every base event, tagged as prefix|eventName. loadFailure and
    /// showFailure each get two handlers; the second builds its message with the callback result's
    /// ToString and a "2" suffix.
    /// </summary>
    public static void registerBaseListener(AdNetwork network, string prefix, YouAPPiBaseAdListener listener) {
      listener.loadSuccess += logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.loadSuccess)}");
      listener.adStarted += logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.adStarted)}");
      listener.adEnded += logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.adEnded)}");
      listener.adExpired += logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.adExpired)}");
      listener.noFill += logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.noFill)}");

      listener.loadFailure += loggerAct<YouAPPiCallbackResult>(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.loadFailure)}");
      listener.showFailure += loggerAct<YouAPPiCallbackResult>(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.showFailure)}");
      // logger0 is called on every failure to build a logger for that exact message, and the
      // returned action runs at once.
      listener.loadFailure += f => logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.loadFailure)}2|{f}")();
      listener.showFailure += f => logger0(network, $"{prefix}|{nameof(YouAPPiBaseAdListener.showFailure)}2|{f}")();
    }

    /// <summary>
    /// Each register method first calls the one for the parent listener type, so a RewardedListener
    /// gets the base, interstitial, video and rewarded loggers in that order.
    /// </summary>
    public static void registerInterstitialListener(
      AdNetwork network, string prefix, InterstitialListener listener
    ) {
      registerBaseListener(network, prefix, listener);
      listener.cardShow += logger0(network, $"{prefix}|{nameof(InterstitialListener.cardShow)}");
      listener.cardClick += logger0(network, $"{prefix}|{nameof(InterstitialListener.cardClick)}");
      listener.cardClose += logger0(network, $"{prefix}|{nameof(InterstitialListener.cardClose)}");
    }

    public static void registerInterstitialVideoListener(
      AdNetwork network, string prefix, InterstitialVideoListener listener
    ) {
      registerInterstitialListener(network, prefix, listener);
      listener.videoStart += logger0(network, $"{prefix}|{nameof(InterstitialVideoListener.videoStart)}");
      listener.videoEnd += logger0(network, $"{prefix}|{nameof(InterstitialVideoListener.videoEnd)}");
      listener.videoSkipped += loggerAct<int>(network, $"{prefix}|{nameof(InterstitialVideoListener.videoSkipped)}");
    }

    public static void registerRewardedListener(
      AdNetwork network, string prefix, RewardedListener listener
    ) {
      registerInterstitialVideoListener(network, prefix, listener);
      listener.rewarded += logger0(network, $"{prefix}|{nameof(RewardedListener.rewarded)}");
    }

    public static void registerLoggingListener(AdNetwork network, string prefix, LoggingListener listener) {
      // nameof(tag) and nameof(message) give the literal words, so a line reads like "log|tag:X
      // message:Y".
      listener.onLog += (tag, message) => log0(AdNetwork.YouAPPi, $"{prefix}|{nameof(tag)}:{tag} {nameof(message)}:{message}");
    }

    /// <summary>
    /// Maps four listener events to cache results: loadSuccess to Ad, noFill to NoFill, adExpired
    /// to Expired and loadFailure to Fail. The handlers are never removed. Each call adds a new set
    /// to the listener, so every subject made for the same listener receives every event.
    /// </summary>
    public static LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(YouAPPiBaseAdListener listener) {
      var sub = new Subject<CacheResult>();
      listener.loadSuccess += () => sub.push(CacheResult.Ad);
      listener.noFill += () => sub.push(CacheResult.NoFill);
      listener.adExpired += () => sub.push(CacheResult.Expired);
      listener.loadFailure += _ => sub.push(CacheResult.Fail);
      return sub;
    }

    #endregion

    #region Factory

    /// <summary>
    /// The init lambda builds FactoryData. The later lambdas each take that data and build the
    /// interstitial functions or the rewarded functions, reusing the listeners created at init.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.YouAPPi,
        new[] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg.youappi;
          // Bridge.init reaches Java only once, so every factory init shares the same future.
          var initFtr = Bridge.init(cfg.appToken);

          var interstitialListener = new InterstitialListener();
          var rewardedListener = new RewardedListener();
          if (isLoggingEnabled) {
            registerInterstitialListener(AdNetwork.YouAPPi, "interstitial", interstitialListener);
            registerRewardedListener(AdNetwork.YouAPPi, "rewarded", rewardedListener);

            var logListener = new LoggingListener();
            // Enabling Java-side logging needs the init handle, so it waits for the init future.
            initFtr.onComplete(init => Bridge.enableYouAPPiLogging(init, logListener));
            registerLoggingListener(AdNetwork.YouAPPi, "log", logListener);
          }

          // Runs on every debug console show, so the entries are registered again each time.
          DConsole.instance.onShow += dc => registerDConsoleStandard(dc, interstitialListener, rewardedListener, cfg, initFtr);

          return createData(new FactoryData(interstitialListener, rewardedListener, initFtr));
        },
        null,
        data => {
          var listener = data.interstitialListener;
          var cacheResult = createCacheResults(listener);

          // Forwards card show, click and close to whichever reporter is subscribed when the ad is
          // shown.
          var events = new SingleSubscriberAdEventListeners();
          listener.cardShow += events.shown;
          listener.cardClick += events.clicked;
          listener.cardClose += events.closed;

          // Cast to BaseAd so the shared interstitial builder accepts any BaseAd subtype.
          var adFtr = data.initFtr.map(init => (BaseAd) new Interstitial(init, listener, INTERSTIAL_AD_UNIT_ID));

          return createYouAPPiInterstitialFns(NETWORK, adFtr, events, cacheResult);
        },
        data => {
          var listener = data.rewardedListener;
          var cacheResult = createCacheResults(listener);

          // One Rewarded instance per factory call is reused for every load and show.
          var rewardedFtr = data.initFtr.map(init => new Rewarded(init, listener, REWARDED_VIDEO_AD_UNIT_ID));

          return rewardedFnsAsync(
            NETWORK, cacheResult,
            F.some(
              rewardedFtr.map<CheckIfHasAdNow>(rewarded => () => rewarded.isReady)
            ),
            rewardedFtr.map(rewarded => new RewardedCacheAndShowFns(rewarded.load,
              () => {
                // Resolves true only when onRewarded fires; a skip or a show failure resolves
                // false. Handlers are attached before show() so an early callback is not missed.
                // They are detached when the future completes, so later shows cannot complete this
                // promise.
                return Future<bool>.async((p, _f) => {
                  listener.rewarded += OnRewarded;
                  listener.videoSkipped += OnVideoSkipped;
                  listener.showFailure += OnShowFailure;
                  _f.onComplete(_ => {
                    listener.rewarded -= OnRewarded;
                    listener.videoSkipped -= OnVideoSkipped;
                    listener.showFailure -= OnShowFailure;
                  });
                  rewarded.show();

                  // Local functions give stable delegate instances, which lets the same handlers
                  // be unsubscribed.
                  void OnRewarded() => p.complete(true);
                  void OnVideoSkipped(int _) => p.complete(false);
                  void OnShowFailure(YouAPPiCallbackResult _) => p.complete(false);
                });
              }))
          );
        },
        null
      );

    #endregion

    /// <summary>
    /// Carries the shared listeners and the init future from the init lambda to the interstitial
    /// and rewarded builders.
    /// </summary>
    private struct FactoryData : IEquatable<FactoryData> {
      public readonly InterstitialListener interstitialListener;
      public readonly RewardedListener rewardedListener;
      public readonly Future<YouAppiInit> initFtr;

      public FactoryData(
        InterstitialListener interstitialListener, RewardedListener rewardedListener, Future<YouAppiInit> initFtr
      ) {
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.initFtr = initFtr;
      }

      public override string ToString() =>
        $"FactoryData(interstitialListener: {interstitialListener}, rewardedListener: {rewardedListener}, " +
        $"initFtr: {initFtr})";

      /// <summary>
      /// Folds the fields with multiply-by-397 and XOR, and unchecked lets overflow wrap. For
      /// hashes 1, 2, 3: (0*397^1)=1, then 1*397^2=399, then 399*397=158403, and 158403^3=158400.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (interstitialListener != null ? interstitialListener.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (rewardedListener != null ? rewardedListener.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ initFtr.GetHashCode();
          return hashCode;
        }
      }

      /// <summary>
      /// Compares each field with Equals, so two values built from the same listener instances and
      /// future are equal.
      /// </summary>
      public bool Equals(FactoryData other) =>
        interstitialListener.Equals(other.interstitialListener) &&
        rewardedListener.Equals(other.rewardedListener) &&
        initFtr.Equals(other.initFtr);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

#region Bridge

    /// <summary>
    /// Holds the Java object passed to the bridge's init callback; ad constructors and the logging
    /// switch both need it.
    /// </summary>
    public struct YouAppiInit {
      public readonly AndroidJavaObject value;
      public YouAppiInit(AndroidJavaObject value) { this.value = value; }
    }

    public static class Bridge {
      /// <summary>
      /// Created when Bridge is first used, because static field initializers run on first access
      /// to the class.
      /// </summary>
      static readonly AndroidJavaClass klass = new AndroidJavaClass(BRIDGE);

      /// <summary>
      /// Future.async fills promise through the out parameter. Static initializers run in textual
      /// order, and promise has no initializer of its own, so this assignment is kept.
      /// </summary>
      static readonly Future<YouAppiInit> _init = Future.async(out promise);
      static Promise<YouAppiInit> promise;
      static bool inited;

      /// <summary>
      /// Only the first call forwards to Java, so later app tokens are ignored and the same future
      /// comes back. The Java callback completes the promise through ASync.OnMainThread, so
      /// continuations run on the main thread.
      /// </summary>
      public static Future<YouAppiInit> init(string appToken) {
        if (!inited) {
          klass.CallStatic(
            "init", appToken,
            new Act1<AndroidJavaObject>(ajo => ASync.OnMainThread(() => promise.complete(new YouAppiInit(ajo))))
          );
        }

        // Set only after CallStatic returns, so if that call throws, inited stays false and the
        // next call tries again.
        inited = true;

        return _init;
      }

      public static void enableYouAPPiLogging(YouAppiInit init, LoggingListener listener) =>
        klass.CallStatic("enableYouAPPiLogging", init.value, listener);
    }

#endregion

#region Ads

    /// <summary>
    /// Creates the Java ad object from a class name and constructor arguments. isReady, show and
    /// load call into Java every time, with nothing cached on the C# side.
    /// </summary>
    public class BaseAd {
      readonly AndroidJavaObject obj;

      protected BaseAd(string javaClassName, params object[] parameters) {
        obj = Droid.jo(javaClassName, parameters);
      }

      public bool isReady => obj.Call<bool>("isReady");
      public void show() => obj.Call("show");
      public void load() => obj.Call("load");
    }

    /// <summary>
    /// The argument order (init handle, listener, ad unit id) is passed unchanged to the Java
    /// constructor named by INTERSTITIAL.
    /// </summary>
    public class Interstitial : BaseAd {
      public Interstitial(YouAppiInit init, InterstitialListener listener, string adUnitId)
        : base(INTERSTITIAL, init.value, listener, adUnitId) { }
    }

    public class InterstitialVideo : BaseAd {
      public InterstitialVideo(YouAppiInit init, InterstitialVideoListener listener, string adUnitId)
        : base(INTERSTITIAL_VIDEO, init.value, listener, adUnitId) { }
    }

    public class Rewarded : BaseAd {
      public Rewarded(YouAppiInit init, RewardedListener listener, string adUnitId)
        : base(REWARDED, init.value, listener, adUnitId) { }
    }

#endregion

#region Listeners

    /// <summary>
    /// Holds the two Java failure arguments as strings.
    /// </summary>
    public struct YouAPPiCallbackResult {
      public readonly string error;
      public readonly string exception;

      public YouAPPiCallbackResult(string error, string exception) {
        this.error = error;
        this.exception = exception;
      }

      public override string ToString() => $"{nameof(YouAPPiCallbackResult)}[" +
        $"{nameof(error)}: {error}" +
        $"{nameof(exception)}: {exception}" +
        "]";
    }

    /// <summary>
    /// Java calls Invoke with the callback's method name. Known names raise the matching event and
    /// return null as the Java result. Other names go to BaseAdListener.Invoke.
    /// </summary>
    public abstract class YouAPPiBaseAdListener : BaseAdListener {
      protected YouAPPiBaseAdListener(string javaInterface) : base(javaInterface) { }

      public event Action loadSuccess;
      public event Action adStarted;
      public event Action adEnded;
      public event Action adExpired;
      public event Action noFill;
      public event Act<YouAPPiCallbackResult> loadFailure;
      public event Act<YouAPPiCallbackResult> showFailure;

      static YouAPPiCallbackResult parseCallbackResult(object error, object exception) => new YouAPPiCallbackResult(
        error.cast<object>().to<string>(),
        exception.cast<object>().to<string>()
      );

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "onLoadSuccess": invoke(() => loadSuccess); break;
          // Failure callbacks are expected to carry error and exception as args[0] and args[1].
          case "onLoadFailure": invoke(() => loadFailure, parseCallbackResult(args[0], args[1])); break;
          case "onShowFailure": invoke(() => showFailure, parseCallbackResult(args[0], args[1])); break;
          case "onAdStarted": invoke(() => adStarted); break;
          case "onAdEnded": invoke(() => adEnded); break;
          case "onAdExpired": invoke(() => adExpired); break;
          case "onNoFill": invoke(() => noFill); break;
          default: return base.Invoke(methodName, args);
        }
        return null;
      }
    }

    public class InterstitialListener : YouAPPiBaseAdListener {
      public event Action cardShow;
      public event Action cardClose;
      public event Action cardClick;

      public InterstitialListener() : base(IINTERSTITIAL_LISTENER) { }
      protected InterstitialListener(string javaInterface) : base(javaInterface) { }

      /// <summary>
      /// Each subclass checks its own names first and then defers to its parent. A rewarded
      /// callback name is looked up through Rewarded, InterstitialVideo, Interstitial, base and
      /// BaseAdListener in that order.
      /// </summary>
      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "onCardShow": invoke(() => cardShow); break;
          case "onCardClose": invoke(() => cardClose); break;
          case "onCardClick": invoke(() => cardClick); break;
          default: return base.Invoke(methodName, args);
        }
        return null;
      }
    }

    public class InterstitialVideoListener : InterstitialListener {
      public event Action videoStart;
      public event Action videoEnd;
      public event Act<int> videoSkipped;

      public InterstitialVideoListener() : base(IINTERSTITIAL_VIDEO_LISTENER) { }
      protected InterstitialVideoListener(string javaInterface) : base(javaInterface) { }

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "onVideoStart": invoke(() => videoStart); break;
          case "onVideoEnd": invoke(() => videoEnd); break;
          // args[0] must be a boxed int, because the unboxing cast throws for any other type.
          case "onVideoSkipped": invoke(() => videoSkipped, (int) args[0]); break;
          default: return base.Invoke(methodName, args);
        }
        return null;
      }
    }

    public class RewardedListener : InterstitialVideoListener {
      public event Action rewarded;

      /// <summary>
      /// The proxy for IREWARDED_LISTENER also receives every callback its parent listener types
      /// handle.
      /// </summary>
      public RewardedListener() : base(IREWARDED_LISTENER) { }

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "onRewarded": invoke(() => rewarded); break;
          default: return base.Invoke(methodName, args);
        }
        return null;
      }
    }

    /// <summary>
    /// Forwards the bridge's log(tag, message) calls as onLog with two string arguments.
    /// </summary>
    public class LoggingListener : BaseAdListener {
      public LoggingListener() : base(ILOGGING_LISTENER) { }

      public event Act<string, string> onLog;

      public override AndroidJavaObject Invoke(string methodName, object[] args) {
        switch (methodName) {
          case "log": invoke(() => onLog, (string) args[0], (string) args[1]); break;
          default: return base.Invoke(methodName, args);
        }
        return null;
      }
    }

#endregion

    /// <summary>
    /// The readiness check polls isReady each time it is asked. Show subscribes the reporter before
    /// calling show(), so the card events from this show reach that reporter.
    /// </summary>
    public static InterstitialFns createYouAPPiInterstitialFns(
      AdNetwork network, Future<BaseAd> adFtr, SingleSubscriberAdEventListeners events,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) {
      return interstitialFnsAsync(
        network, cacheResult,
        F.some(adFtr.map<CheckIfHasAdNow>(rewarded => () => rewarded.isReady)),
        adFtr.map(interstitial => new InterstitialCacheAndShowFns(
          interstitial.load,
          (ReportAdEvents report) => {
            events.subscribe(report);
            interstitial.show();
          })
        ));
    }

    /// <summary>
    /// Registers console commands under the network's string name. The console builds its own ad
    /// objects but reuses the factory's listeners, so their callbacks also feed the factory's
    /// events and cache-result streams.
    /// </summary>
    public static void registerDConsoleStandard(
      DConsole dc, InterstitialListener iListener, RewardedListener rListener,
      YouAPPiCfg cfg, Future<YouAppiInit> initFtr
    ) {
      var r = dc.registrarFor(AdNetwork_.str.asString(NETWORK));
      // initFtr.value is None until init completes, and then "Create" leaves the ad as None.
      registerAdToDConsole(r, () => initFtr.value.map(init => (BaseAd) new Interstitial(init, iListener, INTERSTIAL_AD_UNIT_ID)), $"{nameof(Interstitial)}");
      registerAdToDConsole(r, () => initFtr.value.map(init => (BaseAd) new Rewarded(init, rListener, REWARDED_VIDEO_AD_UNIT_ID)), $"{nameof(Rewarded)}");
    }

    /// <summary>
    /// Each registration captures its own adOpt, which "Create" replaces. "Is ready" logs false
    /// when no ad exists. "Show" shows the ad only if it exists and is ready, and otherwise logs
    /// "not ready".
    /// </summary>
    public static void registerAdToDConsole(DConsoleRegistrar r, Fn<Option<BaseAd>> createAd, string adType) {
      Option<BaseAd> adOpt = Option<BaseAd>.None;

      r.register($"Create {adType}", () => adOpt = createAd());
      r.register($"Is {adType} ready?",
        () => logger0(NETWORK, $"{adType}|{nameof(BaseAd.isReady)}: {adOpt.isSome && adOpt.get.isReady}")()
      );
      r.register($"Show {adType}", () => {
        var x = adOpt.filter(ad => ad.isReady);
        x.voidFold(logger0(AdNetwork.YouAPPi, $"{adType} not ready"), ad => ad.show());
      });
    }
  }
}
