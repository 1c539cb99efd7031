/*
 * Exercises the Android-facing services of the SDK on the engine's device model, section by
 * section, as a game calls them, printing each result. Most sections set a Device field such as
 * permissions, SIM country or answers, call the SDK, advance frames and read back the device-side
 * static state. startOnDevice resets the engine to an Android, non-editor start and is the entry
 * point for AdsScenario too. debugConsole boots the ads through AdsScenario.boot, creates a
 * subscription, opens the console with a tap sequence on a 2x2 screen grid and clicks every entry
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Android;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.beltarix;
using com.beltelor.ObroVia.data_monetization.cuebiq;
using com.beltelor.ObroVia.data_monetization.huq_industries;
using com.beltelor.ObroVia.data_monetization.inlocomedia;
using com.beltelor.ObroVia.data_monetization.mars_media;
using com.beltelor.ObroVia.data_monetization.one_audience;
using com.beltelor.ObroVia.data_monetization.open_signal;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.LocalNotifications;
using com.beltelor.ObroVia.Services;
using UnityEngine;
using UnityEngine.UI;
using Device = Android.Device;

// The Android services on the device stand-in, as a game calls them.
public static class AndroidScenario {
  static void section(string name) => Console.WriteLine($"\n== {name}");
  static void say(string msg) => Console.WriteLine($"  {msg}");

  /// <summary>
  /// Every scenario start goes through this, so the platform and editor flags are back to Android
  /// and false after any session changed them.
  /// </summary>
  public static void startOnDevice() {
    EngineHost.reset();
    Application.platform = RuntimePlatform.Android;
    Application.isEditor = false;
  }

  /// <summary>
  /// Engine logs stay off through the sections and come back on only for the last one.
  /// </summary>
  public static void run() {
    startOnDevice();
    EngineHost.printLogs = false;
    notifications();
    dataMonetization();
    permissions();
    geocoder();
    infoOverlay();
    sentry();
    debugConsole();
    section("RocqAnalytics and BeltarixApi");
    EngineHost.printLogs = true;
    RocqAnalytics.instance.initialize();
    say($"BeltarixApi.init: {BeltarixApi.init(true, false).value}");
  }

  /// <summary>
  /// Posts one notification at once, schedules two more, and schedules a fourth that is cancelled
  /// before it is due; it then reads the tray after 2.5 s, 3.5 s and after cancelAll.
  /// </summary>
  static void notifications() {
    section("Local notifications");
    var notes = LocalNotifications.createInstance();
    var manager = UTNotifications.Manager.Instance;
    string tray() => string.Join(", ", manager.delivered.Select(n => $"#{n.id} {n.title}"));
    notes.post(new NotificationBasicParams("Welcome", "Posted at once", new LocalNotificationId(1).some()));
    notes.schedule(2.seconds(), new NotificationBasicParams("Later", "After 2 s", new LocalNotificationId(2).some()));
    notes.scheduleRepeating(3.seconds(), 5.seconds(), new NotificationBasicParams("Daily", "Every 5 s", new LocalNotificationId(3).some()));
    notes.schedule(4.seconds(), new NotificationBasicParams("Cancelled", "Never shown", new LocalNotificationId(4).some()));
    notes.cancelNotification(new LocalNotificationId(4));
    say($"tray: {tray()}; waiting: {manager.scheduled.Count}");
    // 150 frames of 1/60 s are 2.5 s, past the 2-second notification and before the 3-second
    // repeating one.
    EngineHost.frames(150, 1 / 60f);
    say($"after 2.5 s: {tray()}");
    EngineHost.frames(60, 1 / 60f);
    say($"after 3.5 s: {tray()}");
    manager.click(2);
    // The subscription is made after the click on #2, so the printed line shows whether a late
    // subscriber still gets it.
    notes.receivedNotifications.subscribe(n => say($"a late subscriber got the click on #{n.id} '{n.title}'"));
    notes.cancelAll();
    // 600 frames are 10 s, two periods of the repeating notification, had cancelAll not stopped
    // it.
    EngineHost.frames(600, 1 / 60f);
    say($"after cancelAll and 10 s more: tray [{tray()}], waiting {manager.scheduled.Count}");
  }

  static void dataMonetization() {
    section("Data-monetization SDKs");
    Cuebiq.instance.init(true);
    say($"Cuebiq: COPA-protected = {Android.com.cuebiq.cuebiqsdk.CuebiqSDK.userCOPAProtected}");
    HuqIndustries.instance.init("huq-key");
    say($"Huq: recording {Android.io.huq.sourcekit.HISourceKit.recording} with {Android.io.huq.sourcekit.HISourceKit.apiKey}");
    HuqIndustries.instance.optOut();
    say($"Huq after opt-out: recording {Android.io.huq.sourcekit.HISourceKit.recording}");
    // The call count before the loop, so each print shows calls made since then.
    var inloco = Android.com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.initCalls;
    // Agreement true, true, then false shows a repeated init and a withdrawn consent, with the
    // stored consent read back each time.
    foreach (var agreed in new[] { true, true, false }) {
      InlocoMediaDataMonetization.instance.init("inloco-key", agreed);
      say($"InLoco init(agreed={agreed}): SDK calls {Android.com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.initCalls - inloco}, " +
        $"stored consent {Device.sharedPreferences("InLocoMediaDataMonetization").getBoolean("hasConsent", false)}");
    }
    MarsMedia.instance.activate();
    say($"MarsMedia activate: {Android.com.mobknowsdk.sdk.MobKnowSdk.active}");
    MarsMedia.instance.deactivate();
    say($"MarsMedia deactivate: {Android.com.mobknowsdk.sdk.MobKnowSdk.active}");
    OneAudience.instance.init("oa-key");
    say($"OneAudience init: {Android.com.oneaudience.sdk.OneAudience.initialized} ({Android.com.oneaudience.sdk.OneAudience.appKey})");
    OneAudience.instance.optOut();
    say($"OneAudience opted out: {Android.com.oneaudience.sdk.OneAudience.optedOut}");
    foreach (var agreed in new[] { true, true, false }) {
      OpenSignal.instance.init(agreed);
      say($"OpenSignal init(agreed={agreed}): collecting {Android.com.beltelor.open_signal.OpenSignalApplicationExtension.collecting}, " +
        $"SDK calls {Android.com.beltelor.open_signal.OpenSignalApplicationExtension.calls}");
    }
  }

  /// <summary>
  /// Takes the right side of what loadFromResource returns.
  /// </summary>
  public static AndroidPermissionAskerExplanations explanations() =>
    AndroidPermissionAskerExplanations.loadFromResource().rightValue.get;

  static void permissions() {
    section("Permission asking");
    Device.declaredPermissions = new List<string> {
      "android.permission.INTERNET", "android.permission.ACCESS_COARSE_LOCATION", "android.permission.WRITE_EXTERNAL_STORAGE"
    };
    // Answers are preset per permission: location granted, storage denied; INTERNET gets no
    // answer.
    Device.permissionAnswers["android.permission.ACCESS_COARSE_LOCATION"] = Device.PermissionAnswer.Grant;
    Device.permissionAnswers["android.permission.WRITE_EXTERNAL_STORAGE"] = Device.PermissionAnswer.Deny;
    var asked = AndroidPermissionAsker.instance.askForDangerousPermissions(GeneratedBuildInfo.bundleIdentifier, explanations());
    var dialog = Device.shownDialog;
    say($"dialog '{dialog.title}' [{dialog.positiveButtonText}]:\n    " + dialog.message.Replace("\n", "\n    "));
    say($"before ok: completed {asked.isCompleted}");
    // The tap on the dialog button lets the request go on, and two frames later its future shows
    // whether it completed.
    Device.tapDialogButton();
    EngineHost.frames(2);
    say($"after ok: completed {asked.isCompleted}; granted: {string.Join(", ", Device.grantedPermissions)}");
    // Only the granted location permission is declared now, so no permission is missing for the
    // second request.
    Device.declaredPermissions = new List<string> { "android.permission.ACCESS_COARSE_LOCATION" };
    var again = AndroidPermissionAsker.instance.askForDangerousPermissions(GeneratedBuildInfo.bundleIdentifier, explanations());
    say($"nothing missing: completed {again.isCompleted}, a new dialog shown {Device.shownDialog != null}");
  }

  // A fresh LORVARELGeocoder, as on a new start of the game.
  public static ITLPGeocoder newGeocoder() => (ITLPGeocoder) Activator.CreateInstance(typeof(LORVARELGeocoder), true);

  /// <summary>
  /// Each lookup uses a fresh geocoder, so the first result does not carry over to the second.
  /// </summary>
  static void geocoder() {
    section("Geocoder");
    Device.simCountryIso = "lt";
    say($"SIM country: {newGeocoder().geocode().value}");
    // An empty SIM country sends the lookup to the last known location, whose result arrives
    // asynchronously.
    Device.simCountryIso = "";
    Device.lastKnownLocation = (54.69, 25.28, "LV");
    var fromLocation = newGeocoder().geocode();
    AnalyticsScenario.waitFor(() => fromLocation.isCompleted);
    say($"no SIM, last known location: {fromLocation.value}");
  }

  static void infoOverlay() {
    section("Info overlay");
    com.beltelor.ObroVia.InfoOverlay.InfoOverlay.instance.showInfo("Build 42, config 7");
    say($"shown: '{Android.com.beltelor.info_overlay.InfoOverlayExtension.shownInfo}'");
    com.beltelor.ObroVia.InfoOverlay.InfoOverlay.instance.hideInfo();
    say($"after hide: '{Android.com.beltelor.info_overlay.InfoOverlayExtension.shownInfo}'");
  }

  /// <summary>
  /// Two error paths: a LogEntry with a tag and an edited message, and a message passed with the
  /// exception.
  /// </summary>
  static void sentry() {
    section("Sentry error reporting");
    LORVARELErrorReporting.init();
    try { throw new InvalidOperationException("the level file is broken"); }
    catch (Exception e) {
      Log.d.error(new LogEntry("Loading a level failed", tags: System.Collections.Immutable.ImmutableArray.Create(F.t("level", "3")))
        .withMessage(m => $"{m}: {e.Message}"));
      Log.d.error("Saving failed", e);
    }
    // Prints at most two stack frames, and none when stackTrace is null.
    foreach (var r in Android.com.beltelor.sentry_android.SentryAndroidBridge.reports)
      say($"report [{r.level}] {r.message}\n    tags: {string.Join(", ", r.tags.Select(kv => $"{kv.Key}={kv.Value}"))}\n" +
        $"    extras: {string.Join(", ", r.extras.Select(kv => $"{kv.Key}={kv.Value}"))}\n" +
        $"    stack: {string.Join(" <- ", (r.stackTrace ?? new Android.com.beltelor.sentry_android.SentryAndroidBridge.Frame[0]).Take(2))}");
    say($"static tags: {string.Join(", ", Android.com.beltelor.sentry_android.SentryAndroidBridge.staticTags.Select(kv => $"{kv.Key}={kv.Value}"))}; " +
      $"user id {Android.com.beltelor.sentry_android.SentryAndroidBridge.user?[0]}");
  }

  /// <summary>
  /// Columns, rows and the sector order that opens the console; sectors are numbered 0 to 3 from
  /// the top left, row by row.
  /// </summary>
  public static readonly DConsole.DebugSequenceMouseData sequence =
    new DConsole.DebugSequenceMouseData(2, 2, System.Collections.Immutable.ImmutableList.Create(0, 1, 3, 1, 0, 2, 3, 2, 3, 2, 3));

  // The middle of a sector of the 2x2 grid, numbered from the top left.
  public static void tap(int sector) {
    // Column is sector % 2 and row is sector / 2. Screen y counts from the bottom, hence the flip:
    // sector 3 on 800x600 taps (600, 150).
    Input.tap(new Vector2((sector % 2 + 0.5f) * Screen.width / 2, Screen.height - (sector / 2 + 0.5f) * Screen.height / 2));
    EngineHost.frames(2);
  }

  // The debug console on screen, read and clicked as a developer does.
  public static DConsoleView consoleView => UnityEngine.Object.FindObjectsOfType<DConsoleView>().SingleOrDefault();
  /// <summary>
  /// Every button except Close.
  /// </summary>
  public static Button[] entries => consoleView.GetComponentsInChildren<Button>().Where(b => b.name != "Close").ToArray();
  public static string label(Button b) => b.GetComponentInChildren<Text>().text;
  /// <summary>
  /// The console's Output text, which begins with the clicked entry's name.
  /// </summary>
  public static string consoleOutput => consoleView.GetComponentsInChildren<Text>().Single(t => t.name == "Output").text;
  // The last button of that name: each start of the game registers its own entries.
  public static void click(string entry) =>
    LegalGatesScenario.click(consoleView.GetComponentsInChildren<Button>().Last(b => b.name == entry));

  // Entries "a | b | c" on lines of about 110 characters.
  static string wrap(string line) {
    // Greedy packing: a part starts a new indented line when the current line plus the part would
    // exceed 110 characters; otherwise it is joined with " | ".
    var lines = new List<string>();
    foreach (var part in line.Split(" | "))
      if (lines.Count == 0 || lines[^1].Length + part.Length > 110) lines.Add(lines.Count == 0 ? part : "      " + part);
      else lines[^1] += " | " + part;
    return string.Join("\n", lines);
  }

  // The SDK started as a game starts it (new ObroVia with its debug sequence, the ads signals, a subscription), then the
  // console opened by the sequence and every entry clicked once through it.
  static void debugConsole() {
    section("Debug console");
    // Boot fetches from this server, which serves the configs unchanged.
    using var configs = new Servers.ConfigServer(GameScenario.configsFolder);
    using var subscriptions = new Servers.SubscriptionServer();
    // Requests to the subscription host go to the local server.
    EngineHost.servers[Servers.SubscriptionServer.host] = subscriptions.url;
    AdsScenario.boot(configs, new LORVARELAnalyticsStackDevel(Option<CrunchyParams>.None, Log.d), FallbackAdsCfg.empty);
    SubscriptionScenario.create(new IapScenario.RecordingAnalytics(), new IapScenario.Catalogue());
    // Three taps that don't follow the sequence should leave the console closed.
    foreach (var s in new[] { 0, 1, 2 }) tap(s);
    say($"a wrong sequence: console {(consoleView ? "shown" : "not shown")}");
    foreach (var s in sequence.sequence) tap(s);
    say($"the right sequence: the console shows {entries.Length} entries; what each gave, clicked once:");
    var gave = entries.Select(b => {
      LegalGatesScenario.click(b);
      // Strips the entry name and the following ": " from the output, then keeps at most 40
      // characters followed by "...".
      var shown = consoleOutput.Substring(b.name.Length).TrimStart(':', ' ');
      return (entry: b.name, shown: shown.Length > 40 ? shown.Substring(0, 40) + "..." : shown);
    }).ToArray();
    // Entries are grouped by the part of their name before the last '/', and each group is printed
    // on wrapped lines.
    foreach (var g in gave.GroupBy(e => e.entry.Substring(0, e.entry.LastIndexOf('/'))))
      say(wrap($"  {g.Key}: " + string.Join(" | ", g.Select(e => $"{e.entry.Substring(g.Key.Length + 1)} = {e.shown}"))));
    // Toggles are clicked again to undo the first clicks; the print reads toggles[0], so at least
    // one toggle must exist.
    var toggles = entries.Where(b => label(b) != b.name).ToArray();
    foreach (var b in toggles) LegalGatesScenario.click(b);
    // The geocoder is reset because the console's entries may have changed it.
    click("ITLPGeocoderExts/reset");
    say($"{toggles.Length} toggles clicked again to set them back, e.g. {label(toggles[0])}; the geocoder reset");
    click("Close");
    say($"closed: console {(consoleView ? "shown" : "not shown")}");
  }
}
