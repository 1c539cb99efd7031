/*
 * Sets up the game's shared services and debug tooling. A static constructor records the app
 * version. gameStart does one-time setup on its first successful call: log level, error reporting,
 * analytics, the referrer report, the on-screen error overlay and optional Android permission
 * prompts. The constructor sets screen orientation and sleep timeout, copies the analytics
 * whitelist from the configuration once it arrives, and registers many debug console pages plus a
 * secret input sequence that opens the console. disableGameSound and disableUIInput tie
 * observables to a volume fade and to a screen-blocking overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Android;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.GoogleAnalytics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ErrorReporter = com.beltelor.LORVARELLib.Logger.ErrorReporter;
using Object = UnityEngine.Object;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Components.errors_in_your_face;
using com.beltelor.LORVARELLib.Components.DebugConsole;

namespace com.beltelor.ObroVia {
  public class ObroVia {
    /// <summary>
    /// Groups the tracking ids, application name and version used to set up Google Analytics.
    /// </summary>
    public struct GoogleAnalyticsInitData {
      public readonly string[] trackingIds;
      public readonly string applicationName;
      public readonly string applicationVersion;

      public GoogleAnalyticsInitData(
        string[] trackingIds, string applicationName, string applicationVersion
      ) {
        this.trackingIds = trackingIds;
        this.applicationName = applicationName;
        this.applicationVersion = applicationVersion;
      }
    }

    /// <summary>
    /// Groups the Sentry DSN, app info, unique-errors flag and tag/extra callbacks used for error
    /// reporting.
    /// </summary>
    public struct ErrorReportingData {
      public readonly ErrorReporter.AppInfo appInfo;
      public readonly DSN sentryDsn;
      public readonly bool onlySendUniqueErrors;
      public readonly Act<ExtraData.AddTag> addTags;
      public readonly Act<ExtraData.AddExtra> addExtras;

      public ErrorReportingData(
        ErrorReporter.AppInfo appInfo, DSN sentryDsn, bool onlySendUniqueErrors, 
        Act<ExtraData.AddTag> addTags, Act<ExtraData.AddExtra> addExtras
      ) {
        this.appInfo = appInfo;
        this.sentryDsn = sentryDsn;
        this.onlySendUniqueErrors = onlySendUniqueErrors;
        this.addTags = addTags;
        this.addExtras = addExtras;
      }
    }

    /// <summary>
    /// Set by the static constructor: "editor" in the editor, the activity version name on Android,
    /// and null on any other platform.
    /// </summary>
    public static readonly string appVersion;
    /// <summary>
    /// Player-pref flags that the "ObroVia - Ads" debug console page toggles.
    /// </summary>
    public static readonly PrefVal<bool> adNetworkLogging = PrefVal.player.boolean("ObroVia_adNetworkLogging");
    public static readonly PrefVal<bool> adNetworkTestMode = PrefVal.player.boolean("ObroVia_adNetworkTestMode");
    /// <summary>
    /// Guards gameStart so its setup runs only once per process.
    /// </summary>
    private static bool gameStartCalled;
    /// <summary>
    /// Owns the debug sequence subscription made in the constructor.
    /// </summary>
    private readonly DisposableTracker tracker = new DisposableTracker();
    public readonly LORVARELAnalytics analytics;
    
    static ObroVia() {
      if (Application.isEditor) appVersion = "editor";
      else if (Application.platform == RuntimePlatform.Android)
        appVersion = AndroidActivity.versionName;

      Log.d.info($"App version: {appVersion}");
    }

    /// <summary>
    /// Passed to Screen.sleepTimeout when the caller gives no other value.
    /// </summary>
    private const int DEFAULT_SLEEP_TIMEOUT = -1;

    /// <summary>
    /// Needs to be called before any ObroVia functionality can be used.
    /// </summary>
    public static Future<Unit> gameStart(
      LORVARELAnalytics analytics,
      Option<AndroidPermissionAskerExplanations> permissionAskerExplanations
    ) {
      // A repeat call returns an already completed future and does none of the setup again.
      if (gameStartCalled) return Future.successful(F.unit);
      var log = Log.@default;

      // The constructor also calls LORVARELErrorReporting.init, so init is reached from both entry
      // points.
      ReadLogLevel.readLogLevel(log);
      LORVARELErrorReporting.init();
      RocqAnalytics.instance.initialize();

      analytics.report(new AE_TextureSupport());

      LORVARELAnalyticsReportReferrer.report(
        analytics, LORVARELAnalyticsReportReferrer.referrerReported, LORVARELAnalyticsGAClient.referrer
      );

      {
        // The overlay starts enabled in the editor, in debug builds, or when this pref is set in
        // release.
        var eiyfEnabled = PrefVal.player.boolean("ErrorsInYourFace_enabled");
        var eiyf = new ErrorsInYourFace.Init(10000) {
          enabled = Application.isEditor || Debug.isDebugBuild || eiyfEnabled.value
        };
        // The handlers close over eiyf, so the console toggle changes the live overlay and not a
        // copy. Registration happens once, because the gameStartCalled guard stops later calls
        // from getting here.
        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor("ErrorsInYourFace");
          r.registerToggle("Enabled now", () => eiyf.enabled, v => eiyf.enabled = v);
          r.registerToggle("Enabled PrefVal", eiyfEnabled);
          // Adds one test button per LogType value, so each log level can be checked in the
          // overlay.
          foreach (var logType in EnumUtils.GetValues<LogType>()) {
            r.register(
              $"Test {logType}",
              () => DebugUtils.log(logType, $"{logType} test.")
            );
          }
        };
      }

      // With no explanations this is a completed unit future. Otherwise it is the future of the
      // dangerous-permission request, so callers wait for that request to finish.
      var permissionAskerFuture = permissionAskerExplanations.fold(Future.successful(F.unit), explanations =>
        AndroidPermissionAsker.instance
          .askForDangerousPermissions(GeneratedBuildInfo.bundleIdentifier, explanations)
      );

      // Set only after every step above; if one of them throws, the next call runs the whole setup
      // again.
      gameStartCalled = true;

      return permissionAskerFuture;
    }

    /// <summary>
    /// The timing scopes and debug pages are optional extras; the lasting effects are screen
    /// settings, the whitelist copy and the analytics reference.
    /// </summary>
    public ObroVia(
      bool portrait,
      Future<LORVARELConfig> configuration,
      LORVARELAnalytics analytics,
      LORVARELAnalyticsSettings analyticsSettings,
      Option<ITiming> timing = default(Option<ITiming>),
      int sleepTimeout = DEFAULT_SLEEP_TIMEOUT
    ) {
      // The log level is applied only when ReadLogLevel holds a stored value.
      foreach (var logLevel in ReadLogLevel.level.value)
        Log.@default.level = logLevel;
      var log = Log.@default.withScope("[ObroVia]");
      LORVARELErrorReporting.init();

      // Portrait allows both portrait rotations and blocks landscape; false does the reverse.
      LORVARELSettings.portrait = portrait;
      Screen.autorotateToLandscapeLeft = !portrait;
      Screen.autorotateToLandscapeRight = !portrait;

      Screen.autorotateToPortrait = portrait;
      Screen.autorotateToPortraitUpsideDown = portrait;

      // https://answers.unity.com/questions/1176914/sleep-timeout-cause-crash-after-setresolution-in-a.html
      Screen.sleepTimeout = sleepTimeout;

      // Option iteration: each scope call runs only when timing was supplied, and every open is
      // matched by the closeScope below.
      foreach (var t in timing) t.openScope("analytics");
      // Until the configuration future completes, analyticsSettings keeps whatever whitelist it
      // already had.
      configuration.onComplete(cfg => {
        if (log.isDebug())
          log.debug(
            "Setting analytics whitelists:\n" +
            $"GA: {cfg.analyticsEventWhitelist.gaWhitelist.asDebugString()}"
          );
        analyticsSettings.gaWhitelist.value = cfg.analyticsEventWhitelist.gaWhitelist;
      });
      this.analytics = analytics;
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor("LORVARELAnalytics");
        r.register(
          $"Send {nameof(AE_LORVARELAds_AdFetch)}",
          () => analytics.report(new AE_LORVARELAds_AdFetch(
            AdNetwork.TestNetwork, AdType.Interstitial, AdFetchReportState.Done
          ))
        );
      };
      foreach (var t in timing) t.closeScope();

      foreach (var t in timing) t.openScope("dconsole");

      // The registered lambdas read their values each time they are shown, so the pages reflect
      // the current state.
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor("ObroVia");
        r.register("App Version", () => appVersion);
        r.register("Unity Version", () => Application.unityVersion);
        r.register("LORVARELConfig Version", () => LORVARELConfig.cfgVer.value);
        r.register("Analytics ID", () => ObroViaAnalytics.clientId);

        // Shows None while the configuration future is still pending.
        r.register(
          "Config geocoding result",
          () => configuration.value.flatMap(c => c.deviceGeocoding)
        );
        r.register(
          "GA whitelist",
          () => analyticsSettings.gaWhitelist.value.mkString(", ")
        );
        r.registerCountdown("Clear PlayerPrefs", 5, () => PlayerPrefs.DeleteAll());
        // Registers one referrer test button for each value in DConsole.bools, labelled first or
        // non-first.
        foreach (var first in DConsole.bools) {
          var firstString = first ? "first" : "non-first";
          r.register(
            $"Send test referrer {firstString}",
            () => analytics.report(new AE_Referrer(new GAReferrer(
              "dconsole-test-referrer"
            ), first)).crunchyResult.strict
          );
        }

        {
          var r2 = dc.registrarFor($"{nameof(ObroVia)} - Errors");
          Action genExampleBacktrace = () => {
            // Uses .get, so this only works when the backtrace is generated.
            var bt = Backtrace.generateFromHere().get;
            foreach (var elem in bt.elements.a)
              log.debug($"UBT: {elem}");
          };
          r2.register("Generate example backtrace", genExampleBacktrace);

          if (Application.platform == RuntimePlatform.Android) {
            Action genExampleAndroidBacktrace = () => {
              var bt = Backtrace.generateFromHere().get;
              foreach (var elem in bt.elements.a)
                log.debug($"ABT: {elem.asAndroid()}");
            };
            r2.register("Generate example Android backtrace", genExampleAndroidBacktrace);
          }

          Action logWarn = () => log.warn($"{nameof(DConsole)} test warn message.");
          r2.register("Log warn msg", logWarn);

          Action logError = () => log.error($"{nameof(DConsole)} test error message.");
          r2.register("Log error msg", logError);

          Action logException = () => {
            try {
              throw new Exception("Test exception");
            }
            catch (Exception e) {
              log.error($"{nameof(DConsole)} test exception.", e);
            }
          };
          r2.register("Log exception", logException);

          // Unlike logException, this lets the exception escape the console action uncaught.
          Action justThrowException = () => {
            throw new Exception("Well, you've requested a test exception, " +
                                "so here you have it!");
          };
          r2.register("Throw exception", justThrowException);
        }

        {
          var r2 = dc.registrarFor($"{nameof(ObroVia)} - Ads");
          r2.registerToggle(nameof(adNetworkLogging), adNetworkLogging);
          r2.registerToggle(nameof(adNetworkTestMode), adNetworkTestMode);

          // Lists every network the factories know, so any of them can be added to the forced-init
          // set.
          dc.registerHashSet(
            nameof(AdNetworkProvider.devForceInitAdNetworks),
            AdNetworkProvider.devForceInitAdNetworks,
            AdNetworkProvider.factories.Select(f => f.adNetwork)
          );
        }
      };

      if (Application.platform == RuntimePlatform.Android) {
        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor("Android");
          // The telephony manager is fetched each time the page opens; the values are read when
          // displayed.
          var tm = AndroidActivity.current.telephonyManager;
          r.register("SIM Country code", () => tm.simCountryIso);
          r.register("Network Country code", () => tm.networkCountryIso);
          r.register("Phone Type", () => tm.phoneType);
          r.register("Phone Country code", () => tm.phoneCountryIso);
          r.register("Last Known Location Country Code", () => 
            LORVARELBridge.countryCodeFromLastKnownLocation
          );
          r.register(
            "Install Referrer",
            () => AndroidActivity.installReferrer
          );
          r.register(
            $"Install {nameof(GAReferrer)}",
            () => AndroidActivity.installReferrer.map(GAReferrer.fromQueryString)
          );
        };
      }
      // How to generate sequences:
      // Open cheat console, open cheat console preferences
      // On the right side, click "Mouse" -> "Record Sequence"
      // Enter sequence manually to just the things where it says so
      // Test that it works
      // Copy value from "Actual mouse sequence" to there
      DConsole.registerDebugSequence(
        tracker,
        new DConsole.DebugSequenceMouseData(
          2, 2, ImmutableList.Create(0, 1, 3, 1, 0, 2, 3, 2, 3, 2, 3)
        )
      ).subscribe(tracker, _ => {
        // Each completed mouse sequence logs and sends an AE_DConsoleInvoked event; the
        // subscription lives as long as tracker.
        if (log.isInfo()) log.info("Debug console sequence invoked");
        analytics.report(new AE_DConsoleInvoked());
      });
      if (log.isInfo()) log.info("Debug console sequence registered.");

      foreach (var t in timing) t.closeScope();
    }

    /// <summary>
    /// Each emission disposes the running fade and starts a new 0.2 second fade, to 0 when disabled
    /// or to 1 otherwise. Rapid toggles therefore never run two fades that fight over the volume.
    /// previous starts as an empty disposable, so the first Dispose does nothing.
    /// </summary>
    public static void disableGameSound(
      IDisposableTracker tracker, com.beltelor.LORVARELLib.Reactive.IObservable<bool> disabledObs, ILog log
    ) {
      var previous = F.emptyDisposable;
      disabledObs.subscribe(
        tracker, disabled => {
          if (log.isDebug()) log.debug($"Disable Game Sound change: disabled={disabled}");
          previous.Dispose();
          previous = ASync.StartCoroutine(soundCoroutine(0.2f.seconds(), disabled ? 0 : 1));
        }
      );
    }


    /// <summary>
    /// Fades from the volume at start to targetLevel. For example, going from 1 to 0, perc 0.5
    /// gives volume 0.5.
    /// </summary>
    static IEnumerator soundCoroutine(Duration duration, float targetLevel) {
      var sourceLevel = AudioListener.volume;

      // Real time keeps the fade going even when Time.timeScale is 0, such as while the game is
      // paused.
      foreach (var perc in new CoroutineInterval(duration, TimeScale.Realtime)) {
        AudioListener.volume = Mathf.Lerp(sourceLevel, targetLevel, perc.value);
        yield return null;
      }

      // Sets the exact target after the loop, in case the last interpolation step did not land on
      // it.
      AudioListener.volume = targetLevel;
    }

    /// <summary>
    /// Creates one overlay from the "ObroVia BlockUI" resource, keeps it across scene loads and
    /// starts it hidden. Some shows it and sets the spinner from showSpinner; None hides it and
    /// leaves the spinner's last state untouched.
    /// </summary>
    public static void disableUIInput(
      IDisposableTracker tracker, com.beltelor.LORVARELLib.Reactive.IObservable<Option<BlockUI>> disabledObs, ILog log
    ) {
      var blockUI = Object.Instantiate<ObroViaBlockUI>(
        Resources.Load<ObroViaBlockUI>("ObroVia BlockUI")
      );
      Object.DontDestroyOnLoad(blockUI.gameObject);
      blockUI.gameObject.SetActive(false);
      
      disabledObs.subscribe(
        tracker, disabled => {
          if (log.isDebug()) log.debug($"Disable UI Input change: disabled={disabled}");
          blockUI.gameObject.SetActive(disabled.isSome);
          foreach (var data in disabled) {
            blockUI.spinner.gameObject.SetActive(data.showSpinner);
          }
        }
      );
    }
  }
}
