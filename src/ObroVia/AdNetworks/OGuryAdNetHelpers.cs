/*
 * Wraps a Java ad bridge for Unity. OGuryBridge runs the Java init and sendEulaAccepted calls
 * once, on first access to its lazy value, and then loads, checks and shows ads through static
 * Java calls. OGuryIAdHandlerBridge receives the handler callbacks and raises them again as C#
 * events. ExpirationCheckerManager keeps at most one background thread that polls canShow every
 * second and raises adExpired when it turns false. OGuryAdNetHelpers holds back the ad-fetched
 * signal until 55 seconds have passed since the last show.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using UnityEngine;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using static com.beltelor.LORVARELLib.Android.Droid;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.AdNetworks {
  internal class OGuryIAdHandlerBridge : BaseAdListener {
    /// <summary>
    /// The base argument names the Java interface this listener stands for. The on* methods below
    /// have no C# callers in view; they are marked UsedImplicitly and forward to the matching event
    /// through invoke.
    /// </summary>
    public OGuryIAdHandlerBridge() : base("com.beltelor.ogury.IAdHandlerBridge") {}

    public event Action adAvailable;
    public event Action adNotAvailable;
    public event Action adLoaded;
    public event Action adClosed;
    public event Action adDisplayed, adExpired;
    public event Act<int> adError;

    /// <summary>
    /// Unlike the other callbacks this one is public, because ExpirationChecker calls it from its
    /// own background thread.
    /// </summary>
    public void onAdExpired() { invoke(() => adExpired); }
    [UsedImplicitly] void onAdAvailable() { invoke(() => adAvailable); }
    [UsedImplicitly] void onAdNotAvailable() { invoke(() => adNotAvailable); }
    [UsedImplicitly] void onAdLoaded() { invoke(() => adLoaded); }
    [UsedImplicitly] void onAdClosed() { invoke(() => adClosed); }
    [UsedImplicitly] void onAdError(int errorCode) { invoke(() => adError, errorCode); }
    [UsedImplicitly] void onAdDisplayed() { invoke(() => adDisplayed); }
  }

  internal class OGuryAdHandlerBridge : Binding {
    public OGuryAdHandlerBridge(AndroidJavaObject java) : base(java) { }
  }

  /// <summary>
  /// Binding to OGuryBridge java class.
  /// </summary>
  internal class OGuryBridge {
    /// <summary>
    /// Forcing this value runs init and then sendEulaAccepted, once and in that order. The private
    /// constructor means load, canShow and show can only be reached through this value.
    /// </summary>
    public static readonly LazyVal<OGuryBridge> init =
      F.lazy(() => {
        klass.CallStatic("init");
        klass.CallStatic("sendEulaAccepted");
        return new OGuryBridge();
      });

    private OGuryBridge() {}

    static readonly AndroidJavaClass klass = new AndroidJavaClass("com.beltelor.ogury.OGuryBridge");

    /// <summary>
    /// Wraps the Java handler made for the given listener; the wrapper is what load and show take
    /// later.
    /// </summary>
    public static OGuryAdHandlerBridge createAdHandler(OGuryIAdHandlerBridge handler) => 
      new OGuryAdHandlerBridge(klass.csjo("createAdHandler", handler));
    public void load(OGuryAdHandlerBridge handler) => klass.CallStatic("load", handler.java);
    public bool canShow => klass.CallStatic<bool>("canShow");
    public void show(OGuryAdHandlerBridge handler) => klass.CallStatic("show", handler.java);
  }

  internal class ExpirationCheckerManager {
    readonly OGuryBridge bridge;
    readonly OGuryIAdHandlerBridge adHandler;
    readonly ILog log;
    /// <summary>
    /// Holds the running checker, if any; start and stop keep at most one checker alive at a time.
    /// </summary>
    Option<ExpirationChecker> checkerOpt;

    public ExpirationCheckerManager(
      OGuryBridge bridge, OGuryIAdHandlerBridge adHandler, ILog log
    ) {
      this.bridge = bridge;
      this.adHandler = adHandler;
      this.log = log.withScope("OGuryAdNet.ExpirationChecker >");
    }

    public void start() {
      // Stopping first makes a restart signal the old thread before a new one is spawned. The old
      // thread may still be sleeping for up to a second before it sees the flag.
      stop();
      checkerOpt = new ExpirationChecker(bridge, adHandler, log).some();
    }

    public void stop() {
      foreach (var checker in checkerOpt) checker.stop();
      checkerOpt = F.none<ExpirationChecker>();
    }

    class ExpirationChecker {
      static readonly TimeSpan SLEEP_FOR = new TimeSpan(0, 0, 1);
      /// <summary>
      /// Declared volatile so that a write from stop on the caller's thread is seen by the polling
      /// thread.
      /// </summary>
      volatile bool shouldStop;

      public ExpirationChecker(
        OGuryBridge bridge, OGuryIAdHandlerBridge adHandler, ILog log
      ) {
        if (log.isDebug()) log.debug("Starting thread.");
        var thread = new Thread(() => {
          // The new thread must be attached to JNI before bridge.canShow can call into Java. The
          // finally block detaches it on every exit from the loop, including exceptions.
          var status = AndroidJNI.AttachCurrentThread();
          // 0 is status OK
          if (status == 0) {
            if (log.isDebug())
              log.debug("Thread attached, starting checking.");
            try {
              var canShow = true;

              // canShow starts true, so at least one query runs unless stop was already called.
              // When Java reports false and no stop was requested, adExpired fires once and the
              // loop ends. Otherwise the thread sleeps for one second and queries again.
              while (canShow && ! shouldStop) {
                canShow = bridge.canShow;
                if (! canShow && ! shouldStop) {
                  if (log.isDebug()) log.debug("ad expired.");
                  adHandler.onAdExpired();
                } 
                else {
                  if (log.isDebug()) log.debug($"ad still intact, sleeping for {SLEEP_FOR}");
                  Thread.Sleep(SLEEP_FOR);
                }
              }

              if (log.isDebug())
                log.debug($"Stopping thread, {nameof(canShow)}={canShow}, "+
                          $"{nameof(shouldStop)}={shouldStop}");
            }
            finally {
              AndroidJNI.DetachCurrentThread();
            }
          }
          else {
            log.error($"Can't attach thread to JNI: status = {status}");
          }
        });
        thread.Start();
      }

      public void stop() => shouldStop = true;
    }
  }

  public class OGuryAdNetHelpers {
    public static readonly Duration SHOW_AD_EVERY = 55.seconds();

    public static void onAdLoadedEvt(
      Option<DateTime> lastShown, Fn<DateTime> getNow, Action emitAdFetched, ILog log,
      ITimeContext timeContext = null
    ) {
      timeContext = timeContext.orDefault();
      // With no previous show there is nothing to wait for, so the fetch is emitted at once.
      if (lastShown.isNone) emitAdFetched();
      else {
        // Example: a last show 20 s ago gives a delay of 55 − 20 = 35 s, while 70 s ago gives −15
        // s and emits immediately.
        var elapsed = (getNow() - lastShown.__unsafeGetValue).toDuration();
        var delayFor = SHOW_AD_EVERY - elapsed;
        if (delayFor <= 0.millis()) emitAdFetched();
        else {
          if (log.isDebug())
            log.debug($"Delaying push of {AdNetwork.OGury} ad fetch for {delayFor}.");
          // The scheduled callback is not kept or cancelled here, so each call that lands in this
          // branch schedules its own delayed emit.
          timeContext.after(delayFor, () => {
            if (log.isDebug())
              log.debug("Pushing delayed OGuryAdNet ad fetch.");
            emitAdFetched();
          }, "delay ogury push");
        }
      }
    }
  }
}
