/*
 * Tests of the Android subscription handler as it runs in-process against a local subscription
 * server. A check posts hashed account emails, SKUs and purchase tokens. The server's answer
 * writes a shared data file under Downloads, and a restart with no server reads that file back; a
 * changed last byte makes the handler ignore it. The token file stays after a failed check and is
 * sent and deleted on the next one that succeeds. Every test shares one storage folder and starts
 * with an empty Downloads folder, and the last test loads the SDK afresh in its own load context.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.ObroVia.tlpiab.subscriptions;
using OnePF;
using Servers;
using UnityEngine;
using Xunit;

public class SubscriptionTests : IDisposable {
  // The handler reads the accounts and the Downloads folder once a run, so every test has the same ones.
  static readonly string storage = Path.Combine(TestRun.folder, "sdcard");
  /// <summary>
  /// Put in place of the server URL so the check gets no answer; the handler then reports None.
  /// </summary>
  const string unreachable = "http://127.0.0.1:9/";
  readonly SubscriptionServer server = new SubscriptionServer();
  readonly IapScenario.Catalogue c = new IapScenario.Catalogue();
  readonly IapScenario.RecordingAnalytics analytics = new IapScenario.RecordingAnalytics();

  public SubscriptionTests() {
    SubscriptionScenario.startDevice(storage);
    TestRun.freshConsole();
    // The storage folder is shared by all tests, so deleting Downloads is what clears data and
    // token files left by an earlier test.
    if (Directory.Exists(SubscriptionScenario.downloads)) Directory.Delete(SubscriptionScenario.downloads, true);
    EngineHost.servers[SubscriptionServer.host] = server.url;
  }

  public void Dispose() => server.Dispose();

  /// <summary>
  /// Shared subscription data, written when the server answers a check.
  /// </summary>
  string dataFile => Path.Combine(SubscriptionScenario.downloads, ".ValsaViaGamesData_sub_data_vip.data");
  /// <summary>
  /// Purchase token kept for a later check while no server answer has come.
  /// </summary>
  string tokenFile => Path.Combine(SubscriptionScenario.downloads, ".ValsaViaGamesData_sub_token_vip_monthly.data");

  ISubscriptionHandler start() => SubscriptionScenario.create(analytics, c);

  // Billing with the VIP subscription paid in the store, and the handler on it.
  ISubscriptionHandler startPaid() {
    var iab = IapScenario.create(analytics, c, IapScenario.googlePlay.some());
    var handler = SubscriptionScenario.create(analytics, c, iab);
    // Queues the store's answer for the purchase made below.
    AppStore.purchaseAnswers.Enqueue(0);
    // Waits for billing support first, then for the VIP purchase on that billing instance.
    SubscriptionScenario.await(SubscriptionScenario.await(iab.billingSupported).get.purchase(c.vip));
    return handler;
  }

  // A restart of the app, with the shared files left as they are; the server stays unreachable.
  ISubscriptionHandler restartOffline() {
    // Starting the device again on the same storage stands for an app restart; Downloads is only
    // cleared in the constructor, so the files stay.
    SubscriptionScenario.startDevice(storage);
    EngineHost.servers[SubscriptionServer.host] = unreachable;
    var handler = start();
    Assert.Equal(F.none<bool>(), SubscriptionScenario.await(handler.checkIfSubscribed()));
    return handler;
  }

  [Fact]
  public void serverCheckPostsHashedEmailsAndTokensAndStaysUnsubscribed() {
    var handler = startPaid();
    Assert.Equal(false.some(), SubscriptionScenario.await(handler.checkIfSubscribed()));
    // The request is the last one made; the device's email is sent only as a hash, and the token
    // begins with "token-vip_monthly".
    var form = server.requests.Last().form;
    Assert.Equal(new[] { SubscriptionServer.hashEmail(SubscriptionScenario.EMAIL) }, form["hashedEmails"]);
    Assert.Equal(new[] { GeneratedBuildInfo.bundleIdentifier, "vip_monthly" }, new[] { form["appSku"][0], form["purchaseSku"][0] });
    Assert.StartsWith("token-vip_monthly", form["purchaseToken"][0]);
    Assert.False(handler.subscriptionActive.value);
    Assert.False(File.Exists(dataFile));
  }

  [Fact]
  public void subscribedOnTheServerUntilADateToCome() {
    // An expiry 30 days ahead gives Some(true), writes the data file and records a single
    // subscription event with the SKU.
    server.subscribe(SubscriptionScenario.EMAIL, DateTimeOffset.Now.AddDays(30));
    var handler = startPaid();
    Assert.Equal(true.some(), SubscriptionScenario.await(handler.checkIfSubscribed()));
    Assert.True(handler.subscriptionActive.value);
    Assert.True(File.Exists(dataFile));
    Assert.Equal(new[] { "vip_monthly" }, analytics.events.OfType<AE_TLPIAB_Subscription>().Select(e => e.sku));
  }

  [Fact]
  public void offlineTheSharedDataDecides() {
    server.subscribe(SubscriptionScenario.EMAIL, DateTimeOffset.Now.AddDays(30));
    SubscriptionScenario.await(startPaid().checkIfSubscribed());
    // With no server, the data file written by the earlier check is what makes the handler active.
    Assert.True(restartOffline().subscriptionActive.value);
  }

  [Fact]
  public void debugConsoleChecksWithATestEmailAndForcesActive() {
    var handler = start();
    DConsole.instance.show();
    ConfigScenario.dconsole("SubscriptionHandlerAndroid/vip", "Check server with test email");
    var testHash = SubscriptionServer.hashEmail("test@test.com");
    // The console command sends a request whose only hashed email is the test email's hash.
    Assert.True(AnalyticsScenario.waitFor(() => server.requests.Any(r => r.form["hashedEmails"].Single() == testHash)));
    Assert.Equal(true, ConfigScenario.dconsole("SubscriptionHandlerAndroid/vip", "ForceActive"));
    Assert.True(handler.subscriptionActive.value);
  }

  [Fact]
  public void sharedDataWithAWrongSelfHashIsIgnored() {
    server.subscribe(SubscriptionScenario.EMAIL, DateTimeOffset.Now.AddDays(30));
    SubscriptionScenario.await(startPaid().checkIfSubscribed());
    var bytes = File.ReadAllBytes(dataFile);
    // Flipping the lowest bit of the last byte is enough for the restarted handler to ignore the
    // file.
    bytes[bytes.Length - 1] ^= 1;
    File.WriteAllBytes(dataFile, bytes);
    Assert.False(restartOffline().subscriptionActive.value);
  }

  [Fact]
  public void anExpiredDateIsNotSubscribedOnlineNorOffline() {
    server.subscribe(SubscriptionScenario.EMAIL, DateTimeOffset.Now.AddDays(-1));
    var handler = startPaid();
    Assert.Equal(false.some(), SubscriptionScenario.await(handler.checkIfSubscribed()));
    Assert.False(handler.subscriptionActive.value);
    // An expired answer still writes the data file, and that file keeps the handler inactive
    // offline too.
    Assert.True(File.Exists(dataFile));
    Assert.False(restartOffline().subscriptionActive.value);
  }

  [Fact]
  public void tokenFileKeptOnFailureReadOnRestartAndDeletedOnSuccess() {
    EngineHost.servers[SubscriptionServer.host] = unreachable;
    Assert.Equal(F.none<bool>(), SubscriptionScenario.await(startPaid().checkIfSubscribed()));
    Assert.True(File.Exists(tokenFile));
    SubscriptionScenario.startDevice(storage);
    EngineHost.servers[SubscriptionServer.host] = server.url;
    // After the restart the server answers: the kept token is sent, the result is Some(false) and
    // the token file is gone.
    Assert.Equal(false.some(), SubscriptionScenario.await(start().checkIfSubscribed()));
    Assert.StartsWith("token-vip_monthly", server.requests.Last().form["purchaseToken"][0]);
    Assert.False(File.Exists(tokenFile));
  }

  [Fact]
  public void byDefaultNotSubscribedWithNoDataAndNoServer() =>
    Assert.False(restartOffline().subscriptionActive.value);

  // The accounts are read once a run: this one runs the SDK afresh, on a device with no Google account.
  class FreshRun : AssemblyLoadContext {
    public FreshRun() : base(true) {}
    /// <summary>
    /// ObroVia, Stubs and example are loaded afresh from the test folder, so their static state,
    /// the account list included, starts new.
    /// </summary>
    protected override Assembly Load(AssemblyName name) => name.Name is "ObroVia" or "Stubs" or "example"
      ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
  }

  [Fact]
  public void noAccountsIsNotSubscribedWithoutAServerCall() {
    // Types from this context differ from the test's own, so every step goes through reflection.
    var run = new FreshRun();
    Assembly load(string name) => run.LoadFromAssemblyName(new AssemblyName(name));
    var scenario = load("example").GetType("SubscriptionScenario");
    // The fresh Stubs copy needs the run's persistent data path, which the module initializer only
    // set in the default context.
    load("Stubs").GetType("UnityEngine.Application").GetProperty("persistentDataPath").SetValue(null, UnityEngine.Application.persistentDataPath);
    scenario.GetMethod("startDevice").Invoke(null, new object[] { storage });
    ((IList) load("Stubs").GetType("Android.android.accounts.AccountManager").GetField("accounts").GetValue(null)).Clear();
    ((System.Collections.Generic.Dictionary<string, string>) load("Stubs").GetType("UnityEngine.EngineHost").GetField("servers").GetValue(null))
      [SubscriptionServer.host] = server.url;
    // The third argument, the billing instance, is null.
    var handler = scenario.GetMethod("create").Invoke(null, new[] {
      Activator.CreateInstance(load("example").GetType("IapScenario+RecordingAnalytics")),
      Activator.CreateInstance(load("example").GetType("IapScenario+Catalogue")), null
    });
    var check = handler.GetType().GetMethod("checkIfSubscribed").Invoke(handler, null);
    // await is generic, so it is closed over the type argument of the check's own generic type.
    var await = scenario.GetMethod("await").MakeGenericMethod(check.GetType().GetGenericArguments()[0]);
    // Compared as a string, because an Option from the other context isn't the same type as the
    // test's own.
    Assert.Equal("Some(False)", await.Invoke(null, new[] { check }).ToString());
    // With no accounts the handler answers Some(false) without sending any request.
    Assert.Empty(server.requests);
  }
}
