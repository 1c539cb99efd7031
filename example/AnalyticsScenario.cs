/*
 * Builds the analytics stack with recording back ends and a local Crunchy collector, reports
 * events section by section, and prints what the collector received. waitFor is the polling helper
 * that AdsScenario and AndroidScenario also use to advance engine frames until a condition holds.
 * The sections depend on their order: the keep-alive section needs 12 quiet seconds after the
 * first reports, and the referrer section makes the collector fail once before it succeeds. Each
 * section notes the collector's event count first and prints only what came after it.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using com.beltelor.Cryptography;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using Servers;
using UnityEngine;

// Analytics as a game builds it: the back ends, the Crunchy collector, a keep-alive period.
public static class AnalyticsScenario {
  /// <summary>
  /// Fixed parameters apart from the collector's URL; the current-screen function is called each
  /// time it is asked for.
  /// </summary>
  public static CrunchyParams crunchyParams(CrunchyCollector collector) => new CrunchyParams(
    CrunchyVersion.default_, new Url(collector.url), "obrovia-example", ObroViaAnalytics.clientId,
    "LT".some(), Option<string>.None, Future.successful("experiment-a".some()),
    () => new CurrentScreenInfo("main-menu", Option<string>.None)
  );

  // Runs frames while real time passes, until the condition holds (5 seconds at most).
  public static bool waitFor(Func<bool> done, float frameTime = 1 / 60f) {
    // At most 1000 steps, each one engine frame plus a 5 ms sleep, so about 5 seconds of real
    // time. The final check is returned, so a condition that turns true on the last step still
    // counts.
    for (var i = 0; i < 1000 && !done(); i++) {
      EngineHost.frame(frameTime);
      Thread.Sleep(5);
    }
    return done();
  }

  static void section(string name) => Console.WriteLine($"\n== {name}");

  /// <summary>
  /// strict is taken on every report, but the wait for the Crunchy result and its print happen only
  /// for ICrunchyEvent events.
  /// </summary>
  static void report(LORVARELAnalytics analytics, IAnalyticsEvent evt) {
    Console.WriteLine($"report {evt}");
    var result = analytics.report(evt).crunchyResult.strict;
    if (evt is ICrunchyEvent) {
      waitFor(() => result.isCompleted);
      Console.WriteLine($"  crunchyResult: {result.value}");
    }
  }

  /// <summary>
  /// Prints from index from onward. A form body is shown only when it has more than one field, and
  /// a request whose auth check failed is marked "(bad auth)".
  /// </summary>
  static void printCollected(CrunchyCollector collector, int from) {
    foreach (var e in collector.events.Skip(from))
      Console.WriteLine($"  Crunchy got {e.type}: {string.Join("&", e.query.Select(kv => $"{kv.Key}={kv.Value}"))}" +
        (e.form.Count > 1 ? $" | body {string.Join("&", e.form.Select(kv => $"{kv.Key}={kv.Value}"))}" : "") +
        (e.authOk ? "" : " (bad auth)"));
  }

  public static void run() {
    // Starts from a reset engine so earlier scenarios leave no state behind.
    EngineHost.reset();
    using (var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray())) {
      // The game came from a campaign link: the maker's receiver kept the install referrer, and the game's GA client
      // is wrapped to carry it.
      Android.Device.sharedPreferences("LORVAREL").edit().putString("referrer", "utm_source=google&utm_campaign=launch").commit();
      // The recording client is wrapped by LORVARELAnalyticsGAClient, so the referrer stored below
      // can travel with the hits.
      var ga = new RecordingGAClient();
      // Only dconsole_invoked passes to GA; the next sections show a screen view being held back.
      LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("dconsole_invoked");
      // A 10-second keep-alive period, which the 12-second section below goes past.
      var stack = new LORVARELAnalyticsStack(
        new LORVARELAnalyticsDependencies(new LORVARELAnalyticsGAClient(ga), new RecordingFirebase(), new RecordingFlurry(), crunchyParams(collector),
          LORVARELAnalyticsSettings.instance),
        Log.d, 10.seconds().some()
      );

      section("Report events; the GA whitelist holds only dconsole_invoked");
      report(stack, new AE_DConsoleInvoked());
      report(stack, new AE_ScreenView("shop"));
      Console.WriteLine("  (GA: game_screen_view is not whitelisted)");
      // A screen name of over 110 characters, for the Firebase back end.
      report(stack, new AE_ScreenView("a screen name too long for Firebase " + new string('x', 80)));
      printCollected(collector, 0);

      section("Keep-alive: 12 seconds without events");
      var before = collector.events.Count;
      // Twelve frames of 1 s each move engine time past the 10-second period; the wait then gives
      // the keep-alive request time to reach the collector.
      EngineHost.frames(12, 1f);
      waitFor(() => collector.events.Count > before);
      printCollected(collector, before);

      section("Install referrer");
      var referrer = GAReferrer.fromQueryString("utm_source=google&utm_medium=cpc&utm_campaign=spring%20sale");
      // Cleared so the report is attempted again in this run.
      LORVARELAnalyticsReportReferrer.referrerReported.value = false;
      // The collector fails the next request. The wait below ends when it has used up that
      // failure, and the printed flag shows false.
      collector.failRequests = 1;
      before = collector.events.Count;
      LORVARELAnalyticsReportReferrer.report(stack, LORVARELAnalyticsReportReferrer.referrerReported, referrer.some());
      waitFor(() => collector.failRequests == 0);
      EngineHost.frames(5);
      Console.WriteLine($"  the collector failed: referrer reported = {LORVARELAnalyticsReportReferrer.referrerReported.value}");
      // The second attempt succeeds and sets referrerReported; the third call then runs with the
      // flag already true.
      LORVARELAnalyticsReportReferrer.report(stack, LORVARELAnalyticsReportReferrer.referrerReported, referrer.some());
      waitFor(() => LORVARELAnalyticsReportReferrer.referrerReported.value);
      Console.WriteLine($"  the collector answered OK: referrer reported = {LORVARELAnalyticsReportReferrer.referrerReported.value}");
      LORVARELAnalyticsReportReferrer.report(stack, LORVARELAnalyticsReportReferrer.referrerReported, referrer.some());
      // Waits for at least two new collector events from this section before printing them.
      waitFor(() => collector.events.Count > before + 1);
      printCollected(collector, before);

      section("The other events reach Crunchy");
      before = collector.events.Count;
      report(stack, new AE_TextureSupport());
      report(stack, new AE_Generic(AE_Generic.Kind.ConsentPresented));
      report(stack, new AE_LoaderFunnel("Pixel 9", "Mali-G715", "Android 15", "load-configs", 2, 350));
      report(stack, new AE_XPromo_Game(AE_XPromo_Game.Kind.ClickedInstall, "com.beltelor.other"));
      report(stack, new AE_XPromo_ListingOpened("main-menu", AE_XPromo_ListingOpened.Kind.Normal));
      report(stack, new AE_Bootup(LastSessionData.now.some(), new Age(9).some(), Gender.Female.some()));
      report(stack, new AE_Retention(DateTime.Now.AddDays(-3), DateTime.Now.AddHours(-5).some()));
      // The advertising id blocks, so the game asks for it off the main thread.
      var adInfo = Task.Run(() => AdvertisingIdClient.getAdvertisingIdInfo(AndroidActivity.current)).Result;
      // Builds the data-monetization events from the advertising info, an email address and a user
      // agent, and reports each one.
      foreach (var e in AE_DataMonetization.createForAndroid(adInfo, false, ImmutableArray.Create("Player@Example.com"), "Dalvik/2.1.0".some()))
        report(stack, e);
      printCollected(collector, before);

      section("Devel stack: logs every event, sends only Crunchy");
      before = collector.events.Count;
      // No keep-alive and no other back ends; only Crunchy receives these two events.
      var devel = new LORVARELAnalyticsStackDevel(crunchyParams(collector).some(), Log.d);
      devel.report(new AE_ScreenView("devel-screen"));
      devel.report(new AE_Generic(AE_Generic.Kind.AgeGatePassed));
      waitFor(() => collector.events.Count > before);
      printCollected(collector, before);
    }
  }
}
