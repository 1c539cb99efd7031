/*
 * Sets up the device, meaning its Google accounts and external storage under the temp folder. It
 * maps the subscription host to a local server, then builds a subscription handler the same way
 * the game does and awaits its checks. The offline part points the host at a loopback port with
 * nothing to answer and builds a second handler. The last part shows the debug console and runs
 * the commands that handler registered. The servers map must point at the right address before
 * create is called, because a handler contacts the server as soon as it starts.
 */
using System;
using System.IO;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.ObroVia.tlpiab.subscriptions;
using Servers;
using UnityEngine;
using Account = Android.android.accounts.Account;
using AccountManager = Android.android.accounts.AccountManager;
using AndroidStorage = Android.android.os.Environment;

// Subscription status on an Android device with Google Play, a Google account and the VIP subscription: checked
// with the subscription server stand-in, which answers not subscribed, and with the shared data in Downloads.
public static class SubscriptionScenario {
  /// <summary>
  /// The address of the Google account added in startDevice, also used in the expected hash shown
  /// after the check.
  /// </summary>
  public const string EMAIL = "player@example.com";

  // The Android device with one Google account; its Downloads folder is under storage.
  public static void startDevice(string storage) {
    IapScenario.startDevice();
    EngineHost.printLogs = false;
    // The list is cleared first, so repeated calls do not pile up accounts. The device gets one
    // account of another type next to the Google one.
    AccountManager.accounts.Clear();
    AccountManager.accounts.Add(new Account(EMAIL, "com.google"));
    AccountManager.accounts.Add(new Account("someone@example.com", "com.example.other"));
    // downloads is built from this path, so it must be set before any handler looks for shared
    // data.
    AndroidStorage.externalStorageDirectory = storage;
  }

  public static string downloads => Path.Combine(AndroidStorage.externalStorageDirectory, AndroidStorage.DIRECTORY_DOWNLOADS);

  // As the game starts it: billing first, then the handler for its subscriptions.
  public static ISubscriptionHandler create(LORVARELAnalytics analytics, IapScenario.Catalogue c, ITLPIAB iab = null) {
    // When no billing object is passed in, one is built for Google Play. A caller's own object is
    // kept.
    iab ??= IapScenario.create(analytics, c, IapScenario.googlePlay.some());
    var handler = SubscriptionHandler.factory.get(iab, "vip", new[] { c.vip }, analytics);
    // Each handler created adds its own registration to onShow, so the console gains commands from
    // every handler made.
    DConsole.instance.onShow += handler.registerInDebugConsole;
    return handler;
  }

  /// <summary>
  /// Pumps the engine until the future completes, then unwraps its value.
  /// </summary>
  public static A await<A>(Future<A> f) {
    AnalyticsScenario.waitFor(() => f.isCompleted);
    return f.value.get;
  }

  static void section(string name) => Console.WriteLine($"\n== {name}");
  static void say(string msg) => Console.WriteLine($"  {msg}");

  public static void run() {
    startDevice(Path.Combine(Path.GetTempPath(), "obrovia-sdcard"));
    using var server = new SubscriptionServer();
    EngineHost.servers[SubscriptionServer.host] = server.url;
    var c = new IapScenario.Catalogue();
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    var analytics = AdsScenario.analytics(collector);

    section("1. Factory");
    say($"Android with {GeneratedBuildInfo.iapStore.get}: factory {(SubscriptionHandler.factory.isSome ? "given" : "none")}");
    // The files are listed before any handler is created, so the count covers only data left by
    // earlier runs.
    var offlineData = Directory.Exists(downloads) ? Directory.GetFiles(downloads, ".ValsaViaGamesData_sub_data_*") : new string[0];
    var handler = create(analytics, c);
    say($"handler {handler.GetType().Name}; shared data files left by earlier runs: {offlineData.Length}");

    section("2. Check with the server");
    // The handler has already made one request when it started, so this check brings the total to
    // two.
    var result = await(handler.checkIfSubscribed());
    say($"server requests: {server.requests.Count} (one when the handler started, one for checkIfSubscribed)");
    var form = server.requests.Last().form;
    say($"checkIfSubscribed = {result}; posted {string.Join(", ", form.Select(kv => $"{kv.Key}: [{string.Join(", ", kv.Value)}]"))}");
    say($"({EMAIL} hashes to {SubscriptionServer.hashEmail(EMAIL)}; vip is not purchased, so no token was sent)");
    say($"subscriptionActive {handler.subscriptionActive.value}, contactingServer {handler.contactingServer.value}");
    // Port 9 on loopback has nothing serving it here, so this check gets no answer. The real
    // address is put back on the next line.
    EngineHost.servers[SubscriptionServer.host] = "http://127.0.0.1:9/";
    say($"with no server to reach: checkIfSubscribed = {await(handler.checkIfSubscribed())}, subscriptionActive {handler.subscriptionActive.value}");
    EngineHost.servers[SubscriptionServer.host] = server.url;

    section("3. Offline");
    EngineHost.servers[SubscriptionServer.host] = "http://127.0.0.1:9/";
    var offline = create(analytics, c);
    // Waits until the offline handler has finished trying the server, so the reported status
    // reflects its fallback to shared data.
    AnalyticsScenario.waitFor(() => !offline.contactingServer.value);
    say($"shared data files in {downloads}: {offlineData.Length}; a handler with no server says subscriptionActive " +
      $"{offline.subscriptionActive.value} (the data counts only with its self-hash right, {EMAIL} in it and a date to come)");
    EngineHost.servers[SubscriptionServer.host] = server.url;

    section("4. Debug console (of the handler made last)");
    DConsole.instance.show();
    var group = "SubscriptionHandlerAndroid/vip";
    say($"{group}: {string.Join(", ", DConsole.instance.commands.Where(x => x.group == group).Select(x => x.name))}");
    var before = server.requests.Count;
    var answer = ConfigScenario.dconsole(group, "Check server with test email");
    AnalyticsScenario.waitFor(() => server.requests.Count > before);
    // Waits until the future's string form no longer reads as unresolved, which shows the
    // command's answer has arrived.
    AnalyticsScenario.waitFor(() => answer.ToString() != "Future(None)");
    say($"Check server with test email: {answer}; it posted hashedEmails {server.requests.Last().form["hashedEmails"][0]}");
    // The command is a toggle: the first call turns it on and the second turns it off. Both are
    // read from the handler made last.
    ConfigScenario.dconsole(group, "ForceActive");
    say($"ForceActive on: subscriptionActive {offline.subscriptionActive.value}");
    ConfigScenario.dconsole(group, "ForceActive");
    say($"ForceActive off: subscriptionActive {offline.subscriptionActive.value}");
  }
}
