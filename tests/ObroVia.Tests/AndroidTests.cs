/*
 * Checks the game's Android services against a simulated device, driving time with
 * EngineHost.frames and reading the fake Java side to see what each service sent. Each test starts
 * from the device scenario with logs silenced and a fresh debug console. The notification tests
 * trace delivery times frame by frame, the consent test checks that stored values survive a reset
 * and block repeat SDK calls, and the permission and geocoder tests check which thread or frame an
 * answer arrives on. The console tests drive the tap sequence that opens it and click its entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Android.com.beltelor.sentry_android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Android;
using com.beltelor.ObroVia.data_monetization.cuebiq;
using com.beltelor.ObroVia.data_monetization.huq_industries;
using com.beltelor.ObroVia.data_monetization.inlocomedia;
using com.beltelor.ObroVia.data_monetization.mars_media;
using com.beltelor.ObroVia.data_monetization.one_audience;
using com.beltelor.ObroVia.data_monetization.open_signal;
using com.beltelor.ObroVia.LocalNotifications;
using com.beltelor.ObroVia.Services;
using UnityEngine;
using Xunit;
using Device = Android.Device;
using Manager = UTNotifications.Manager;

public class AndroidTests {
  public AndroidTests() {
    // Every test starts on the simulated device with a new console, so tests do not share console
    // registrations.
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
  }

  /// <summary>
  /// The title and the notification id both come from id, so delivery lists can be checked by id.
  /// </summary>
  static NotificationBasicParams note(int id) => new NotificationBasicParams($"n{id}", "text", new LocalNotificationId(id).some());

  [Fact]
  public void notificationsArePostedScheduledCancelledAndClicksReplayed() {
    var notes = LocalNotifications.createInstance();
    notes.post(note(1));
    notes.schedule(2.seconds(), note(2));
    notes.scheduleRepeating(1.seconds(), 1.seconds(), note(3));
    notes.schedule(1.seconds(), note(4));
    notes.cancelNotification(new LocalNotificationId(4));
    EngineHost.frames(100, 1 / 60f);
    Assert.Equal(new[] { 1, 3 }, Manager.Instance.delivered.Select(n => n.id));
    EngineHost.frames(30, 1 / 60f);
    Assert.Equal(new[] { 1, 2, 3 }, Manager.Instance.delivered.Select(n => n.id).OrderBy(i => i));
    // The click happens before the subscription, yet the subscriber still gets note 2, so clicks
    // are replayed to late subscribers.
    Manager.Instance.click(2);
    var clicked = new List<int>();
    notes.receivedNotifications.subscribe(n => clicked.Add(n.id));
    Assert.Equal(new[] { 2 }, clicked);
    // cancelAll also stops the repeating note 3, so nothing is delivered in the next 200 frames.
    notes.cancelAll();
    EngineHost.frames(200, 1 / 60f);
    Assert.Empty(Manager.Instance.delivered);

    // In the editor, createInstance gives the no-op implementation.
    Application.isEditor = true;
    Assert.IsType<LocalNotificationsNoOp>(LocalNotifications.createInstance());
  }

  [Fact]
  public void notificationDelaysAreWholeSeconds() {
    var notes = LocalNotifications.createInstance();
    notes.schedule(new Duration(1999), note(1));
    notes.schedule(new Duration(999), note(2));
    EngineHost.frame(0.01f);
    Assert.Equal(new[] { 2 }, Manager.Instance.delivered.Select(n => n.id));
    EngineHost.frames(2, 0.5f);
    Assert.Equal(new[] { 2, 1 }, Manager.Instance.delivered.Select(n => n.id));
  }

  [Fact]
  public void dataMonetizationSdksGetTheirCalls() {
    // Each wrapper call must reach its fake SDK; Cuebiq init(false) leaves userCOPAProtected true.
    Cuebiq.instance.init(false);
    Assert.True(Android.com.cuebiq.cuebiqsdk.CuebiqSDK.userCOPAProtected);
    HuqIndustries.instance.init("k");
    Assert.True(Android.io.huq.sourcekit.HISourceKit.recording);
    HuqIndustries.instance.optOut();
    Assert.False(Android.io.huq.sourcekit.HISourceKit.recording);
    MarsMedia.instance.activate();
    Assert.Equal("true", Android.com.mobknowsdk.sdk.MobKnowSdk.app);
    OneAudience.instance.init("oa");
    OneAudience.instance.optOut();
    Assert.True(Android.com.oneaudience.sdk.OneAudience.optedOut);
  }

  [Fact]
  public void consentIsStoredAndTheSdkCalledOnlyWhenItChanges() {
    // Removing the stored consent makes the first init(false) the baseline, so no SDK call is
    // expected for it.
    foreach (var name in new[] { "InLocoMediaDataMonetization", "OpenSignal" }) Device.sharedPreferences(name).edit().remove("hasConsent").commit();
    InlocoMediaDataMonetization.instance.init("key", false);
    OpenSignal.instance.init(false);
    Assert.Equal(0, Android.com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.initCalls);
    Assert.Equal(0, Android.com.beltelor.open_signal.OpenSignalApplicationExtension.calls);
    // The change to true makes exactly one SDK call per wrapper.
    InlocoMediaDataMonetization.instance.init("key", true);
    OpenSignal.instance.init(true);
    Assert.Equal(1, Android.com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.initCalls);
    Assert.Equal(1, Android.com.beltelor.open_signal.OpenSignalApplicationExtension.calls);
    // The reset clears the call counters but, as the last assert shows, not the shared
    // preferences, so the unchanged consent makes no new call.
    EngineHost.reset();
    InlocoMediaDataMonetization.instance.init("key", true);
    OpenSignal.instance.init(true);
    Assert.Equal(0, Android.com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.initCalls);
    Assert.Equal(0, Android.com.beltelor.open_signal.OpenSignalApplicationExtension.calls);
    Assert.True(Device.sharedPreferences("OpenSignal").getBoolean("hasConsent", false));
  }

  [Fact]
  public void permissionsAreAskedAfterTheDialog() {
    // Of the two declared permissions, only fine location is dangerous and needs asking.
    Device.declaredPermissions = new List<string> { "android.permission.INTERNET", "android.permission.ACCESS_FINE_LOCATION" };
    Device.permissionAnswers["android.permission.ACCESS_FINE_LOCATION"] = Device.PermissionAnswer.Grant;
    var asked = AndroidPermissionAsker.instance.askForDangerousPermissions(GeneratedBuildInfo.bundleIdentifier, AndroidScenario.explanations());
    // The device answers on its Java threads; the game hears it on the main one.
    Thread answeredOn = null;
    asked.onComplete(_ => answeredOn = Thread.CurrentThread);
    Assert.Contains("Location: to show offers", Device.shownDialog.message);
    // The request waits on the explanation dialog; frames alone do not complete it.
    EngineHost.frames(3);
    Assert.False(asked.isCompleted);
    Device.tapDialogButton();
    EngineHost.frames(2);
    Assert.True(asked.isCompleted);
    // The completion callback runs on the test's main thread, not on a device thread.
    Assert.Same(Thread.CurrentThread, answeredOn);
    Assert.Contains("android.permission.ACCESS_FINE_LOCATION", Device.grantedPermissions);
    // Asking again once the permission is granted completes at once and shows no new dialog.
    var dialog = Device.shownDialog;
    Assert.True(AndroidPermissionAsker.instance.askForDangerousPermissions(GeneratedBuildInfo.bundleIdentifier, AndroidScenario.explanations()).isCompleted);
    Assert.Same(dialog, Device.shownDialog);
  }

  [Fact]
  public void explanationsFollowImpliedPermissions() {
    var explanations = AndroidScenario.explanations();
    // Coarse location shares fine location's explanation.
    Assert.Equal(explanations.findExplanationFor("android.permission.ACCESS_FINE_LOCATION"),
      explanations.findExplanationFor("android.permission.ACCESS_COARSE_LOCATION"));
    Assert.True(explanations.findExplanationFor("android.permission.READ_EXTERNAL_STORAGE").isSome);
    // A permission with no explanation gives no dialog content.
    Assert.True(explanations.dialogContent(new[] { "android.permission.CAMERA" }).isNone);
    var content = explanations.dialogContent(new[] { "android.permission.CAMERA", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" }).get;
    Assert.StartsWith("The game asks for these permissions:", content);
    // Split gives two parts, so the location text appears once even though fine and coarse are
    // both asked.
    Assert.Equal(2, content.Split("Location: to show offers").Length);
  }

  [Fact]
  public void geocoderTakesTheOverrideThenTheSimThenTheLocation() {
    // With a SIM country set, it wins over the last known location.
    Device.simCountryIso = "lt";
    Device.lastKnownLocation = (54.7, 25.3, "LV");
    Device.grantedPermissions.Add("android.permission.ACCESS_COARSE_LOCATION");
    Assert.Equal("lt", AndroidScenario.newGeocoder().geocode().value.get.get.countryCode);
    // An empty SIM country falls back to the location.
    Device.simCountryIso = "";
    // The location is geocoded off the main thread: the answer comes on a later frame.
    var fromLocation = AndroidScenario.newGeocoder().geocode();
    Assert.False(fromLocation.isCompleted);
    Assert.True(AnalyticsScenario.waitFor(() => fromLocation.isCompleted));
    Assert.Equal("LV", fromLocation.value.get.get.countryCode);
    DConsole.instance.show();
    // The console override wins over the device; the finally resets it so later tests do not get
    // "br".
    DConsole.instance.run("ITLPGeocoderExts", "br");
    try { Assert.Equal("br", AndroidScenario.newGeocoder().geocode().value.get.get.countryCode); }
    finally { DConsole.instance.run("ITLPGeocoderExts", "reset"); }
    // Off Android the geocoder completes with None.
    Application.platform = RuntimePlatform.LinuxPlayer;
    Assert.True(AndroidScenario.newGeocoder().geocode().value.get.isNone);
  }

  [Fact]
  public void infoOverlayReachesTheJavaOverlay() {
    // showInfo and hideInfo reach the Java overlay directly.
    com.beltelor.ObroVia.InfoOverlay.InfoOverlay.instance.showInfo("hi");
    Assert.Equal("hi", Android.com.beltelor.info_overlay.InfoOverlayExtension.shownInfo);
    com.beltelor.ObroVia.InfoOverlay.InfoOverlay.instance.hideInfo();
    Assert.Null(Android.com.beltelor.info_overlay.InfoOverlayExtension.shownInfo);
  }

  [Fact]
  public void loggedErrorsReachSentry() {
    LORVARELErrorReporting.init();
    // Single() below shows the warning does not reach Sentry; only the error does.
    Log.d.warn("only a warning");
    try { throw new InvalidOperationException("broken"); }
    catch (Exception e) { Log.d.error(new LogEntry("failed", tags: ImmutableArray.Create(F.t("level", "3")), backtrace: Backtrace.fromException(e))); }
    var report = SentryAndroidBridge.reports.Single();
    Assert.Equal("ERROR", report.level);
    Assert.Equal("failed", report.message);
    Assert.Equal("3", report.tags["level"]);
    // App tags and extras are added to every report; the top stack frame comes from this test
    // method, where the exception was thrown.
    Assert.Equal("Android", report.tags["App:platform"]);
    Assert.True(report.extras.ContainsKey("App:frameCount"));
    Assert.Contains("loggedErrorsReachSentry", report.stackTrace[0].function);
  }

  [Fact]
  public void debugSequenceFiresOnlyForTheRightTaps() {
    var tracker = new DisposableTracker();
    var opened = 0;
    DConsole.registerDebugSequence(tracker, AndroidScenario.sequence).subscribe(tracker, _ => opened++);
    // The first ten taps followed by a 2 must not open the console.
    foreach (var s in AndroidScenario.sequence.sequence.Take(10)) AndroidScenario.tap(s);
    AndroidScenario.tap(2);
    Assert.Equal(0, opened);
    // The full sequence opens it exactly once.
    foreach (var s in AndroidScenario.sequence.sequence) AndroidScenario.tap(s);
    Assert.Equal(1, opened);
    tracker.Dispose();
    // Creating the notifications service registers its console commands, which show up when the
    // console opens.
    LocalNotifications.createInstance();
    DConsole.instance.show();
    Assert.Contains(DConsole.instance.commands, c => c.group == "LocalNotifications" && c.name == "cancelAll");
  }

  [Fact]
  public void theSequenceShowsTheConsoleWhoseButtonsRunTheEntries() {
    var on = false;
    // The handler registers the test entries each time the console is shown.
    DConsole.instance.onShow += dc => {
      var r = dc.registrarFor("Test");
      r.register("answer", () => 42);
      r.register("fail", () => { throw new InvalidOperationException("broken"); });
      r.registerToggle("flag", () => on, v => on = v);
    };
    var tracker = new DisposableTracker();
    DConsole.registerDebugSequence(tracker, AndroidScenario.sequence);
    foreach (var s in AndroidScenario.sequence.sequence) AndroidScenario.tap(s);
    // A toggle's label shows its current value.
    Assert.Equal(new[] { "Test/answer", "Test/fail", "Test/flag: False" }, AndroidScenario.entries.Select(AndroidScenario.label));
    AndroidScenario.click("Test/answer");
    Assert.Equal("Test/answer: 42", AndroidScenario.consoleOutput);
    AndroidScenario.click("Test/fail");
    // An exception from an entry is caught and shown as the console output.
    Assert.Equal("Test/fail threw InvalidOperationException: broken", AndroidScenario.consoleOutput);
    AndroidScenario.click("Test/flag");
    Assert.True(on);
    // The toggle's label is refreshed after the click.
    Assert.Equal("Test/flag: True", AndroidScenario.label(AndroidScenario.entries[2]));
    AndroidScenario.click("Close");
    // Close hides the console view.
    Assert.False(AndroidScenario.consoleView);
    tracker.Dispose();
  }
}
