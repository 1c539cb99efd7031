/*
 * Checks the analytics stack by building it over recording fakes for GA, Firebase and Flurry plus
 * a local collector for the crunchy back end, then reporting events and reading what each fake
 * received. The constructor resets the engine host and narrows the GA whitelist, so each test
 * starts from the same settings. Most tests go through stack(), which wires the shared fakes into
 * one dependencies object, and crunchyResult(), which waits for a report's crunchy answer. Other
 * tests cover the legal gates, referrer parsing, Firebase naming rules and RSA signature checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Assets.modules.legal_gates;
using com.beltelor.Cryptography;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;
using Servers;
using UnityEngine;
using Xunit;

public class AnalyticsTests : IDisposable {
  /// <summary>
  /// Each test gets a fresh collector, and Dispose releases it when the test ends.
  /// </summary>
  readonly CrunchyCollector collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
  readonly RecordingGAClient ga = new RecordingGAClient();
  readonly RecordingFirebase firebase = new RecordingFirebase();
  readonly RecordingFlurry flurry = new RecordingFlurry();

  public AnalyticsTests() {
    EngineHost.reset();
    EngineHost.printLogs = false;
    // Only "dconsole_invoked" passes the GA whitelist, which is why the screen view in the first
    // test reaches Firebase and Flurry but not GA.
    LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("dconsole_invoked");
  }

  public void Dispose() => collector.Dispose();

  /// <summary>
  /// Builds a new stack on the shared fakes each time; tests pass None for keepAlive where no
  /// keep-alive event may show up among the recorded hits.
  /// </summary>
  LORVARELAnalyticsStack stack(Option<Duration> keepAlive) => new LORVARELAnalyticsStack(
    new LORVARELAnalyticsDependencies(ga, firebase, flurry, AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance),
    Log.d, keepAlive
  );

  /// <summary>
  /// Blocks until the report's crunchy future completes, failing the test if waitFor gives up, then
  /// returns whether the collector accepted the event.
  /// </summary>
  static bool crunchyResult(LORVARELAnalyticsReport report) {
    var f = report.crunchyResult.strict;
    Assert.True(AnalyticsScenario.waitFor(() => f.isCompleted));
    return f.value.get;
  }

  [Fact]
  public void eventsReachTheBackEndsTheyImplementAfterTheWhitelist() {
    // Only the first report's crunchy result is awaited; Single() below then expects the screen
    // view to add no collector event.
    var analytics = stack(Option<Duration>.None);
    Assert.True(crunchyResult(analytics.report(new AE_DConsoleInvoked())));
    analytics.report(new AE_ScreenView("shop"));
    // GA gets only the whitelisted event, while Firebase and Flurry get both; Flurry's string also
    // carries the event's parameters.
    Assert.Equal(new[] { "dconsole_invoked" }, ga.hits.Select(h => ((GAEvent) h).category));
    Assert.Equal(new[] { "dconsole_invoked", "game_screen_view" }, firebase.events.Select(e => e.name));
    Assert.Equal(new[] { "dconsole_invoked", "game_screen_view name=shop" }, flurry.events);
    var evt = collector.events.Single();
    Assert.Equal("dconsole", evt.type);
    Assert.True(evt.authOk);
    Assert.Equal("obrovia-example", evt.query["app"]);
    Assert.Equal("main-menu", evt.query["screen-name"]);
  }

  [Fact]
  public void invalidFirebaseEventsAreNotSent() {
    // A 101-character screen name makes the Firebase event invalid, so Firebase drops it while
    // Flurry still records it.
    stack(Option<Duration>.None).report(new AE_ScreenView(new string('x', 101)));
    Assert.Empty(firebase.events);
    Assert.Single(flurry.events);
  }

  [Fact]
  public void keepAliveGoesStraightToGAAndCrunchyAfterEachQuietPeriod() {
    // Timeline with a 10 s keep-alive: the report comes at 8 s, and 8 s later (16 s) GA still
    // holds only that report, so the quiet period restarted at the report. Three more seconds
    // bring it to 11 s since the report and the keep-alive reaches both GA and crunchy, even
    // though its name is not whitelisted.
    var analytics = stack(10.seconds().some());
    EngineHost.frames(8, 1f);
    analytics.report(new AE_DConsoleInvoked());
    // frameTime 0 lets the collector answer without moving the clock, so the timeline above stays
    // exact.
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 1, frameTime: 0));
    EngineHost.frames(8, 1f);
    Assert.Single(ga.hits);
    EngineHost.frames(3, 1f);
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 2));
    Assert.Equal(new[] { "dconsole_invoked", "session_keep_alive" }, ga.hits.Select(h => ((GAEvent) h).category));
    Assert.Equal(new[] { "dconsole", "session_keep_alive" }, collector.events.Select(e => e.type));
  }

  [Fact]
  public void collectorErrorsGiveFalse() {
    // The collector rejects the next request, so the crunchy result comes back false.
    collector.failRequests = 1;
    Assert.False(crunchyResult(stack(Option<Duration>.None).report(new AE_Generic(AE_Generic.Kind.ConsentPassed))));
  }

  [Fact]
  public void referrerIsMarkedReportedOnlyOnceCrunchyAccepts() {
    // The wrapper keeps the report made inside LORVARELAnalyticsReportReferrer.report, so the test
    // can await its crunchy result.
    var analytics = new LastReport(stack(Option<Duration>.None));
    var reported = RxRefAsRef(false);
    var referrer = GAReferrer.fromQueryString("utm_source=google&utm_campaign=spring%20sale").some();
    // First call is rejected and the flag stays false, so the referrer is sent again on the next
    // call.
    collector.failRequests = 1;
    LORVARELAnalyticsReportReferrer.report(analytics, reported, referrer);
    Assert.False(crunchyResult(analytics.last));
    Assert.False(reported.value);
    LORVARELAnalyticsReportReferrer.report(analytics, reported, referrer);
    Assert.True(AnalyticsScenario.waitFor(() => reported.value));
    // The third call still sends an event, but with first-report "false"; the rejected first
    // attempt is not in collector.events, hence a count of 2.
    LORVARELAnalyticsReportReferrer.report(analytics, reported, referrer);
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 2));
    Assert.Equal(new[] { "true", "false" }, collector.events.Select(e => e.query["first-report"]));
    // The %20 in the query string is decoded before it reaches crunchy.
    Assert.Equal("spring sale", collector.events[0].query["campaign-name"]);
  }

  /// <summary>
  /// In-memory flag standing in for the stored "reported" ref.
  /// </summary>
  class MemRef : Ref<bool> { public bool value { get; set; } }

  // Hands each event on and keeps the last report.
  class LastReport : LORVARELAnalytics {
    readonly LORVARELAnalytics analytics;
    public LORVARELAnalyticsReport last;
    public LastReport(LORVARELAnalytics analytics) { this.analytics = analytics; }
    /// <summary>
    /// Every report is forwarded unchanged; only the last one is remembered.
    /// </summary>
    public LORVARELAnalyticsReport report(IAnalyticsEvent data) => last = analytics.report(data);
  }
  /// <summary>
  /// Builds a MemRef holding v.
  /// </summary>
  static Ref<bool> RxRefAsRef(bool v) => new MemRef { value = v };

  [Fact]
  public void develStackSendsOnlyCrunchy() {
    // The devel stack gets only crunchy params, with no GA, Firebase or Flurry fakes.
    var devel = new LORVARELAnalyticsStackDevel(AnalyticsScenario.crunchyParams(collector).some(), Log.d);
    Assert.True(devel.report(new AE_DConsoleInvoked()).crunchyResult.strict.value.get);
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 1));
  }

  [Fact]
  public void eventParamsReachCrunchy() {
    var analytics = stack(Option<Duration>.None);
    // Only DXT5 is marked as supported, so crunchy sees dxt5 "true" and etc2 "false".
    SystemInfo.supportedTextureFormats = new HashSet<TextureFormat> { TextureFormat.DXT5 };
    Assert.True(crunchyResult(analytics.report(new AE_TextureSupport())));
    // First bootup 100 s ago is sent in seconds; the 99 to 101 range allows for time passing
    // during the test.
    Assert.True(crunchyResult(analytics.report(new AE_Retention(DateTime.Now.AddSeconds(-100), Option<DateTime>.None))));
    Assert.Equal("true", collector.events[0].query["dxt5"]);
    Assert.Equal("false", collector.events[0].query["etc2"]);
    Assert.InRange(long.Parse(collector.events[1].query["first_bootup"]), 99, 101);
    // Each event is awaited in turn, so collector.events[2] to [7] follow the order of this list
    // after the two events above.
    foreach (var e in new IAnalyticsEvent[] {
      new AE_LoaderFunnel("Pixel 9", "Mali-G715", "Android 15", "load-configs", 2, 350),
      new AE_XPromo_Game(AE_XPromo_Game.Kind.ClickedInstall, "com.beltelor.other"),
      new AE_XPromo_ListingOpened("main-menu", AE_XPromo_ListingOpened.Kind.Link),
      new AE_Bootup(LastSessionData.now.withLastBootup(DateTime.Now.AddSeconds(-50)).withLastActivity(DateTime.Now.AddSeconds(-20)).some(), new Age(9).some(), Gender.Female.some()),
      new AE_TLPIAB_Subscription("vip_monthly"),
      AE_DataMonetization.createForAndroid(AdvertisingIdClient.getAdvertisingIdInfo(AndroidActivity.current), false,
        ImmutableArray.Create(" Player@Example.com"), "Dalvik".some()).get
    }) Assert.True(crunchyResult(analytics.report(e)));
    string param(int i, string key) => collector.events[i].query[key];
    Assert.Equal(new[] { "loader-funnel", "xpromo-game", "xpromo-listing", "bootup", "tlpiab-subscription", "data-monetization" }, collector.events.Skip(2).Select(e => e.type));
    Assert.Equal(("Pixel 9", "Mali-G715", "Android 15", "load-configs", "2", "350"),
      (param(2, "device_model"), param(2, "graphics_device_name"), param(2, "os_version"), param(2, "step_name"), param(2, "step_index"), param(2, "time_taken_ms")));
    // ClickedInstall goes out as "InstallBtn", not as the enum name.
    Assert.Equal(("InstallBtn", "com.beltelor.other", "main-menu", "Link"), (param(3, "kind"), param(3, "game"), param(4, "from"), param(4, "kind")));
    Assert.Equal(("9", "female"), (param(5, "age"), param(5, "gender")));
    // Bootup 50 s and last activity 20 s ago, each given one second of slack.
    Assert.InRange(long.Parse(param(5, "last_bootup")), 49, 51);
    Assert.InRange(long.Parse(param(5, "last_activity")), 19, 21);
    Assert.Equal(("tlpiab-subscription", "vip_monthly"), (collector.events[6].type, param(6, "sku")));
    // The data monetization event carries its fields in the form body, not in the query.
    var body = collector.events[7].form;
    Assert.Equal((Android.Device.advertisingId, "adid", "false", "Dalvik"), (body["id"], body["id_kind"], body["opted_out"], body["system_ua"]));
    Assert.Equal(AE_DataMonetization.HashedEmail.fromEmail("player@example.com").asString(), body["hashed_emails"]);
  }

  [Fact]
  public void secondsFromNowCountsFromAUtcTimeOutsideUtc() {
    // Switches the process time zone to one that is not UTC; ClearCachedData is needed because
    // TimeZoneInfo.Local is cached, and the finally restores TZ so later tests see the old zone.
    var tz = Environment.GetEnvironmentVariable("TZ");
    Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
    TimeZoneInfo.ClearCachedData();
    try {
      // Guards that the switch took effect; Asia/Kolkata sits at +5:30.
      Assert.NotEqual(TimeSpan.Zero, TimeZoneInfo.Local.BaseUtcOffset);
      // An instant 100 s ago, converted to Unix milliseconds and back; read as local time it would
      // be off by hours instead of 100 s.
      var utc = DateTimeOffset.UtcNow.AddSeconds(-100).ToUnixTimeMilliseconds().fromUnixTimestampInMilliseconds();
      Assert.InRange(utc.secondsFromNow(), 99, 101);
    }
    finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
  }

  [Fact]
  public void legalGatesGiveTheChosenYearAndAreSkippedNextTime() {
    // Clears stored consent and birth date so both gates show.
    PlayerPrefs.DeleteKey("agreeded_on_consent");
    PlayerPrefs.DeleteKey("date_of_birth");
    var analytics = stack(Option<Duration>.None);
    var consent = LegalGatesScenario.consentGate();
    var age = LegalGatesScenario.ageGate();
    var date = LegalGatesInitProcess.startConsentGate(consent, age, analytics);
    LegalGatesScenario.click(consent.get<UIClickForwarder>("_continue"));
    LegalGatesScenario.click(age.get<UIClickForwarder>("ok"));
    // After the consent and a first OK, no date has been chosen yet.
    Assert.False(date.isCompleted);
    LegalGatesScenario.slide(age.get<SlideTickerForwarder>("slideTicker"), 60);
    LegalGatesScenario.click(age.get<UIClickForwarder>("left"));
    LegalGatesScenario.click(age.get<UIClickForwarder>("ok"));
    Assert.Equal(new DateTime(1999, 12, 31), date.value.get);
    // Three crunchy events come from the gates; sorting makes the check independent of arrival
    // order.
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 3));
    Assert.Equal(new[] { "age-gate-passed", "consent-passed", "consent-presented" }, collector.events.Select(e => e.query["kind"]).OrderBy(k => k));

    // After the reset, the same gates give the stored date with no clicks, so the choice outlived
    // it.
    EngineHost.reset();
    consent = LegalGatesScenario.consentGate();
    age = LegalGatesScenario.ageGate();
    Assert.Equal(new DateTime(1999, 12, 31), LegalGatesInitProcess.startConsentGate(consent, age, analytics).value.get);
  }

  [Fact]
  public void theGamesGAClientCarriesTheInstallReferrer() {
    var hits = new RecordingGAClient();
    // The game's client adds a referrer to the hit, whose campaign name must be "run".
    new LORVARELAnalyticsGAClient(hits).Event(new GAEvent("e"));
    Assert.Equal("run", ((GAEvent) hits.hits.Single()).referrer.get.campaignName.get);
  }

  [Fact]
  public void firebaseEventRules() {
    var p = FirebaseEvent.createEmptyParams();
    // Names must not start with a digit, use the firebase_ prefix, contain a hyphen or exceed 40
    // characters.
    Assert.False(FirebaseEvent.a("level_up", p).isLeft);
    Assert.True(FirebaseEvent.a("1level", p).isLeft);
    Assert.True(FirebaseEvent.a("firebase_x", p).isLeft);
    Assert.True(FirebaseEvent.a("level-up", p).isLeft);
    Assert.True(FirebaseEvent.a(new string('a', 41), p).isLeft);
    var many = FirebaseEvent.createEmptyParams();
    // 26 valid parameters plus one whose name has a space give exactly two errors.
    for (var i = 0; i < 26; i++) many.Add($"p{i}", (long) i);
    many.Add("bad name", "x");
    Assert.Equal(2, FirebaseEvent.a("ok", many).leftOrThrow.Count);
  }

  [Fact]
  public void referrerQueryIsParsedIntoCampaignFields() {
    // The empty utm_content becomes None and %20 is decoded to a space.
    var r = GAReferrer.fromQueryString("utm_source=google&utm_medium=cpc&utm_term=run%20game&utm_content=&utm_campaign=x&utm_id=7");
    Assert.Equal("google", r.campaignSource.get);
    Assert.Equal("cpc", r.campaignMedium.get);
    Assert.Equal("run game", r.campaignKeyword.get);
    Assert.True(r.campaignContent.isNone);
    Assert.Equal("7", r.campaignId.get);
    var withReferrer = new RecordingGAClient();
    // withDefaultReferrer attaches r to the event sent through the recorder.
    GAClient.withDefaultReferrer(withReferrer, r).Event(new GAEvent("e"));
    Assert.Equal("google", ((GAEvent) withReferrer.hits.Single()).referrer.get.campaignSource.get);
  }

  [Fact]
  public void signaturesAreVerifiedWithTheX509Key() {
    // A fresh 2048-bit key signs with SHA-1 and PKCS#1 v1.5, and its public key is exported as an
    // X.509 SubjectPublicKeyInfo blob.
    using var rsa = RSA.Create(2048);
    var data = Encoding.UTF8.GetBytes("{\"orderId\":\"GPA.1\"}");
    var signature = rsa.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
    var publicKey = rsa.ExportSubjectPublicKeyInfo();
    Assert.True(CryptUtil.VerifySignature_2048_Bit_PKCS1_v1_5(data, signature, publicKey));
    // Flipping one bit of the data must make the same signature fail.
    data[2] ^= 1;
    Assert.False(CryptUtil.VerifySignature_2048_Bit_PKCS1_v1_5(data, signature, publicKey));
  }
}
