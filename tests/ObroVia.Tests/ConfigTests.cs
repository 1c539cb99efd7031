/*
 * Exercises config loading against a local ConfigServer: fetching from lists of URLs, header and
 * timeout failures, the wait for the immediate configs, and parsing with fallback from the net to
 * the cache to the defaults. It also covers delayed-init subsystems, the cross-promo config and
 * game start. Each test gets a fresh device scenario and console, analytics wired to a collector
 * and a recording GA client, and its own temporary cache folder, which Dispose deletes. Error log
 * events are gathered into errors. Analytics arrive asynchronously, so checks on them poll with
 * waitFor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.errors_in_your_face;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using Servers;
using UnityEngine;
using Xunit;
using Device = Android.Device;

public class ConfigTests : IDisposable {
  /// <summary>
  /// Receives the reported analytics events, which crunchy groups by type. It is disposed with the
  /// test.
  /// </summary>
  readonly CrunchyCollector collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
  readonly RecordingGAClient ga = new RecordingGAClient();
  readonly LORVARELAnalytics analytics;
  /// <summary>
  /// A GUID in the name gives each test its own cache folder, so cached configs from one test never
  /// reach another.
  /// </summary>
  readonly string cacheDir = Path.Combine(Path.GetTempPath(), "obrovia-test-cache-" + Guid.NewGuid().ToString("N"));
  readonly List<LogEvent> errors = new List<LogEvent>();

  public ConfigTests() {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
    analytics = ConfigScenario.analytics(collector, ga);
    // Log.onLogEvent is static, so Dispose removes this handler again.
    Log.onLogEvent += onLog;
  }

  void onLog(LogEvent e) { if (e.level == Log.Level.ERROR) errors.Add(e); }

  public void Dispose() {
    Log.onLogEvent -= onLog;
    collector.Dispose();
    if (Directory.Exists(cacheDir)) Directory.Delete(cacheDir, true);
  }

  /// <summary>
  /// Turns each event of a type into "kind/name", for example "FetchStart/game".
  /// </summary>
  string[] crunchy(string type) => collector.events.Where(e => e.type == type).Select(e => e.query["kind"] + "/" + e.query["name"]).ToArray();

  /// <summary>
  /// Starts every config fetch and runs the wait coroutine to its end. The callback receives
  /// whether a cached config exists and returns the longest wait; by default that is 5 s either
  /// way.
  /// </summary>
  ObroViaLoader.StartFetchConfigsStageResult fetchAndWait(ConfigServer server, Fn<bool, Duration> maxTime = null) {
    var stage1 = ConfigScenario.fetchAll(analytics, server, cacheDir);
    GameScenario.runCoroutine(stage1.waitForImmediateCfgEnumerator(
      TimeContext.DEFAULT.passedSinceStartup, cached => (maxTime ?? (_ => Duration.fromSeconds(5)))(cached), Log.d
    ));
    return stage1;
  }

  [Fact]
  public void fetchSendsTheQueryAndTakesTheGeocodeHeader() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    server.ipGeocode = "DE";
    // The country comes from the server's geocode header rather than from the config body.
    var got = ConfigScenario.fetchGame(analytics, ConfigScenario.urls(true, server.url + "game.json"), Duration.fromSeconds(5)).get.rightValue.get;
    Assert.Equal("{ \"lives\": 5 }", got.configJson.json.Trim());
    Assert.Equal("DE", got.ipGeocoding.get.countryCode);
    Assert.Equal(new[] { "game", "app-ver", "cfg-ver", "build", "device-country", "age", "t", "segment" }, server.requests.Single().query.Keys);
    // The request carries these query keys in this order.
    Assert.Equal("12", server.requests.Single().query["age"]);
    Assert.True(AnalyticsScenario.waitFor(() => crunchy("config").Contains("FetchStart/game")));
  }

  [Fact]
  public void aReleaseBuildSendsTheProdBuildTag() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    // isDebugBuild is process-wide, so it is restored before the assertion runs.
    Debug.isDebugBuild = false;
    try { ConfigScenario.fetchGame(analytics, ConfigScenario.urls(true, server.url + "game.json"), Duration.fromSeconds(5)); }
    finally { Debug.isDebugBuild = true; }
    Assert.Equal("prod", server.requests.Single().query["build"]);
  }

  [Fact]
  public void theFirstSuccessAmongUrlsWinsBesideADeadOne() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    // Disposing this server before use leaves its URL unanswered. The fetch still succeeds from
    // the live server and logs no error.
    var dead = new ConfigServer(GameScenario.configsFolder);
    dead.Dispose();
    var got = ConfigScenario.fetchGame(analytics, ConfigScenario.urls(true, dead.url + "game.json", server.url + "game.json"), Duration.fromSeconds(5));
    Assert.StartsWith(server.url, got.get.rightValue.get.configJson.url.url.ToString());
    Assert.Empty(errors);
  }

  [Fact]
  public void fetchFailsOnAWrongHeaderATimeoutAndWhenEveryUrlFails() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    var game = ConfigScenario.urls(true, server.url + "game.json");
    server.sendOrganizationHeader = false;
    Assert.IsType<ConfigWrongHeaderError>(ConfigScenario.fetchGame(analytics, game, Duration.fromSeconds(5)).get.leftValue.get.errors.Single());
    // Passing false to urls turns off the header check, so the same response is accepted.
    Assert.False(ConfigScenario.fetchGame(analytics, ConfigScenario.urls(false, server.url + "game.json"), Duration.fromSeconds(5)).get.isLeft);
    server.sendOrganizationHeader = true;
    server.delay = TimeSpan.FromSeconds(2);
    // A 2 s server delay against a 300 ms limit ends in a timeout.
    Assert.IsType<ConfigTimeoutError>(ConfigScenario.fetchGame(analytics, game, new Duration(300)).get.leftValue.get.errors.Single());
    server.delay = TimeSpan.Zero;
    server.errorStatus = 500;
    var failure = ConfigScenario.fetchGame(analytics, ConfigScenario.urls(true, server.url + "game.json", server.url + "x.json"), Duration.fromSeconds(5));
    Assert.Equal(2, failure.get.leftValue.get.errors.Length);
    Assert.Equal(2, errors.Count(e => e.entry.message.StartsWith("Error while fetching configs")));
    // Three fetches failed: the wrong header, the timeout, and the pair of 500 responses.
    // FetchFailed is therefore reported once per fetch, not once per URL.
    Assert.True(AnalyticsScenario.waitFor(() => crunchy("config").Count(k => k == "FetchFailed/game") == 3));
  }

  [Fact]
  public void theWaitEndsWhenTheConfigsArriveOrAtTheMaximumTime() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    var asked = new List<bool>();
    var started = Time.realtimeSinceStartup;
    // With no cache the limit is asked for twice, once per immediate config, with cached false.
    // Even with 10 s allowed, the wait ends as soon as both configs arrive.
    var stage1 = fetchAndWait(server, cached => { asked.Add(cached); return Duration.fromSeconds(10); });
    Assert.True(Time.realtimeSinceStartup - started < 5);
    Assert.All(stage1.immediateCfgsData, c => Assert.True(c.future.isCompleted));
    // Parsing writes the fetched configs to the cache, so the next wait sees cached true.
    ConfigScenario.parse(stage1, analytics);
    server.delay = TimeSpan.FromSeconds(3);
    var maxTimes = new List<bool>();
    started = Time.realtimeSinceStartup;
    stage1 = fetchAndWait(server, cached => { maxTimes.Add(cached); return new Duration(cached ? 300 : 5000); });
    // A 3 s delay against the 300 ms limit ends the wait early with both fetches still pending.
    Assert.InRange(Time.realtimeSinceStartup - started, 0.3f, 4f);
    Assert.All(stage1.immediateCfgsData, c => Assert.False(c.future.isCompleted));
    Assert.Equal(new[] { false, false }, asked);
    Assert.Equal(new[] { true, true }, maxTimes);
  }

  [Fact]
  public void configsComeFromTheNetThenTheCacheThenTheDefaults() {
    var server = new ConfigServer(GameScenario.configsFolder);
    var fromNet = ConfigScenario.parse(fetchAndWait(server), analytics);
    Assert.Equal(5, fromNet.immediateConfigs.game);
    Assert.Equal(2, Directory.GetFiles(cacheDir).Length);
    // With the server gone the configs come from the two cached files. After those are deleted,
    // only the defaults remain: gameCommon false and game 3.
    server.Dispose();
    var fromCache = ConfigScenario.parse(fetchAndWait(server), analytics);
    Assert.Equal(5, fromCache.immediateConfigs.game);
    foreach (var f in Directory.GetFiles(cacheDir)) File.Delete(f);
    var defaults = ConfigScenario.parse(fetchAndWait(server), analytics);
    Assert.Equal((false, 3), (defaults.immediateConfigs.gameCommon, defaults.immediateConfigs.game));
    // Each of the three loads reports one Init event per config, six in all.
    Assert.True(AnalyticsScenario.waitFor(() => crunchy("config").Count(k => k.StartsWith("Init")) == 6));
    Assert.Equal(new[] { "InitDefault/game", "InitDefault/gameCommon", "InitNet/game", "InitNet/gameCommon", "InitCache/game", "InitCache/gameCommon" }
      .OrderBy(k => k), crunchy("config").Where(k => k.StartsWith("Init")).OrderBy(k => k));
  }

  [Fact]
  public void aCorruptCacheIsDeletedAndABrokenConfigIsNotCached() {
    using var server = new ConfigServer(ConfigScenario.folderWith(("game.json", "{ \"lives\": \"many\" }")));
    var stage2 = ConfigScenario.parse(fetchAndWait(server), analytics);
    // The bad lives value makes game fall back to its default of 3 and keeps it out of the cache.
    // gameCommon parses and is the only config cached.
    Assert.Equal((true, 3), (stage2.immediateConfigs.gameCommon, stage2.immediateConfigs.game));
    Assert.Equal(new[] { "gameCommon-1_1_obrovia_.json" }, Directory.GetFiles(cacheDir).Select(Path.GetFileName));
    var logged = errors.Single(e => e.entry.message.StartsWith("Error while parsing config"));
    Assert.Contains(logged.entry.tags, t => t._1 == "cfg-ver" && t._2 == "1");
    Assert.Contains(logged.entry.extras, t => t._1 == "url" && t._2.StartsWith(server.url + "game.json"));
    var cached = Directory.GetFiles(cacheDir).Single();
    File.WriteAllText(cached, "garbage");
    server.errorStatus = 500;
    // A cache file that won't parse is deleted, and with the server failing gameCommon falls back
    // to false.
    var again = ConfigScenario.parse(fetchAndWait(server), analytics);
    Assert.False(again.immediateConfigs.gameCommon);
    Assert.False(File.Exists(cached));
  }

  [Fact]
  public void delayedSubsystemsInitOnceTheirSourceArrives() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    server.delay = TimeSpan.FromSeconds(1);
    var stage1 = ConfigScenario.fetchAll(analytics, server, cacheDir);
    var stage2 = ConfigScenario.parse(stage1, analytics);
    // The delayed server hasn't answered yet, so both subsystems report no source.
    Assert.True(stage2.lorvarelCfgSubsystem.tryInit().isNone);
    Assert.True(stage2.lorvarelXPromoCfgSubsystem.tryInit().isNone);
    DConsole.instance.show();
    Assert.True(((Option<LORVARELConfig>) ConfigScenario.dconsole("lorvarelCfgSubsystem", "current")).isNone);
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted && stage1.xpromoConfigJsonF.isCompleted);
    var viaConsole = (Option<LORVARELConfig>) ConfigScenario.dconsole("lorvarelCfgSubsystem", "try init");
    // Once the sources arrive, the console's try init returns the parsed config.
    Assert.Equal("https://beltelor.example", viaConsole.get.links.web);
    Assert.True(stage2.lorvarelXPromoCfgSubsystem.tryInit().isSome);
    // The mapped subsystem reports under the source's name with the map name appended.
    var chained = stage2.lorvarelCfgSubsystem.map("Web", cfg => cfg.links.web.some());
    Assert.Equal("https://beltelor.example", chained.tryInit().get);
    Assert.True(AnalyticsScenario.waitFor(() => crunchy("subsystem").Length == 5));
    Assert.Equal(new[] { "NoSource/obrovia", "NoSource/tlpxpromo", "Success/obrovia", "Success/obroviaMappedToWeb", "Success/tlpxpromo" }, crunchy("subsystem").OrderBy(k => k));
  }

  [Fact]
  public void aMapperThatGaveNoneStaysGivenUp() {
    var source = Option<int>.None;
    var subsystem = DelayedInitSubsystem.a(() => source, (int i) => (i > 1).opt(i), "numbers", Log.d, analytics);
    Assert.True(subsystem.tryInit().isNone);
    source = 1.some();
    // The mapper gives None for 1. After that the subsystem stays given up even when 2 would pass,
    // and its future never completes.
    Assert.True(subsystem.tryInit().isNone);
    source = 2.some();
    Assert.True(subsystem.tryInit().isNone);
    Assert.False(subsystem.future.isCompleted);
    Assert.True(AnalyticsScenario.waitFor(() => crunchy("subsystem").Length == 2));
    // Only one NoSource and one MapperNone are reported.
    Assert.Equal(new[] { "MapperNone/numbers", "NoSource/numbers" }, crunchy("subsystem").OrderBy(k => k));
  }

  [Fact]
  public void theXPromoConfigResolvesPromoImagesAndRemembersSeenButtons() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    var stage1 = ConfigScenario.fetchAll(analytics, server, cacheDir);
    var stage2 = ConfigScenario.parse(stage1, analytics);
    AnalyticsScenario.waitFor(() => stage1.xpromoConfigJsonF.isCompleted);
    var app = stage2.lorvarelXPromoCfgSubsystem.tryInit().get.apps.Single();
    // Relative image paths in the cross-promo config resolve against the server's base URL.
    Assert.Equal(server.url + "pelvirix/main.png", (string) app.promoImageUrls.Single().main);
    Assert.Equal(server.url + "pelvirix/thumb.png", (string) app.promoImageUrls.Single().thumbnail);
    // Clears the stored seen flag so the button starts as new.
    PlayerPrefs.DeleteKey("com.beltelor.pelvirixXPromoButton");
    var stateful = new XPromoGridButtonStatefulSettings(app, false, false);
    Assert.True(stateful.isNew.value);
    stateful.isNew.value = false;
    // A new settings object for the same app reads the stored false.
    Assert.False(new XPromoGridButtonStatefulSettings(app, false, false).isNew.value);
  }

  [Fact]
  public void theXPromoParserDropsTheGamesOwnBundle() {
    var json = File.ReadAllText(Path.Combine(GameScenario.configsFolder, "tlpxpromo.json")).Replace("\"apps\": [",
      "\"apps\": [{ \"name\": \"O\", \"icon\": \"o.png\", \"description\": \"d\", \"tag-line\": \"t\", \"pkg\": \"com.beltelor.obrovia\", " +
      "\"url\": \"https://play.example/o\", \"promo-pics\": [], \"is-ad\": true },");
    var cfg = Config.parseJson(json).rightValue.get;
    var baseUrl = new Url("http://127.0.0.1/c/");
    // Without a bundle id, both the inserted app and the config's own app are kept.
    Assert.Equal(2, cfg.eitherAs(TLPXPromoConfig.parser(baseUrl, Option<string>.None)).rightValue.get.apps.Length);
    var apps = cfg.eitherAs(TLPXPromoConfig.parser(baseUrl, GeneratedBuildInfo.bundleIdentifier.some())).rightValue.get.apps;
    Assert.Equal(new[] { "com.beltelor.pelvirix" }, apps.Select(a => a.bundleIdentifier));
    // A promo image entry with only main fails to parse.
    Assert.True(Config.parseJson("{\"main\": \"m.png\"}").rightValue.get.eitherAs(PromoImageUrls.parser(baseUrl)).isLeft);
  }

  [Fact]
  public void gameStartRunsOnceAndAsksForPermissions() {
    // Clears the static run-once flag through reflection so gameStart runs again in this process.
    typeof(ObroVia).GetField("gameStartCalled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    Device.declaredPermissions = new() { "android.permission.ACCESS_COARSE_LOCATION" };
    Device.permissionAnswers["android.permission.ACCESS_COARSE_LOCATION"] = Device.PermissionAnswer.Grant;
    ReadLogLevel.level.value = Log.Level.INFO.some();
    Future<Unit> started;
    try {
      started = ObroVia.gameStart(analytics, AndroidScenario.explanations().some());
      // gameStart applies the log level stored in ReadLogLevel. The finally block puts both values
      // back.
      Assert.Equal(Log.Level.INFO, Log.d.level);
    } finally {
      ReadLogLevel.level.value = Option<Log.Level>.None;
      Log.d.level = Log.Level.DEBUG;
    }
    // The start waits until the permission explanation dialog is answered.
    Assert.False(started.isCompleted);
    Device.tapDialogButton();
    Assert.True(AnalyticsScenario.waitFor(() => started.isCompleted && collector.events.Any(e => e.type == "texture-support")));
    Assert.Contains("android.permission.ACCESS_COARSE_LOCATION", Device.grantedPermissions);
    // A second call returns a completed future without running again, and texture support stays
    // reported once even after more frames.
    Assert.True(ObroVia.gameStart(analytics, AndroidScenario.explanations().some()).isCompleted);
    DConsole.instance.show();
    Assert.False((bool) ConfigScenario.dconsole("ErrorsInYourFace", "Enabled now"));
    EngineHost.frames(5);
    Assert.Single(collector.events, e => e.type == "texture-support");
  }

  [Fact]
  public void newObroViaSetsTheScreenAndTheGAWhitelistAndRegistersTheDebugConsole() {
    using var server = new ConfigServer(GameScenario.configsFolder);
    var stage1 = ConfigScenario.fetchAll(analytics, server, cacheDir);
    var stage2 = ConfigScenario.parse(stage1, analytics);
    // An empty whitelist keeps GA from sending the first report.
    LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet<string>.Empty;
    new ObroVia(false, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance, sleepTimeout: 30);
    Assert.Equal((true, false, 30), (Screen.autorotateToLandscapeLeft, Screen.autorotateToPortrait, Screen.sleepTimeout));
    analytics.report(new AE_DConsoleInvoked());
    Assert.Empty(ga.hits);
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted);
    stage2.lorvarelCfgSubsystem.tryInit();
    // Initialising the config subsystem fills the whitelist, so the next report reaches GA.
    Assert.Contains("dconsole_invoked", LORVARELAnalyticsSettings.instance.gaWhitelist.value);
    analytics.report(new AE_DConsoleInvoked());
    Assert.Single(ga.hits);
    DConsole.instance.show();
    Assert.Equal("1.0", ConfigScenario.dconsole("ObroVia", "App Version"));
    Assert.Equal(ObroViaAnalytics.clientId, ConfigScenario.dconsole("ObroVia", "Analytics ID"));
    Assert.Equal("lt", ((Option<GeocodeResult>) ConfigScenario.dconsole("ObroVia", "Config geocoding result")).get.countryCode);
    var before = ObroVia.adNetworkTestMode.value;
    // Invoking the console entry flips the ads test mode. The old value is restored afterwards.
    try { Assert.Equal(!before, ConfigScenario.dconsole("ObroVia - Ads", "adNetworkTestMode")); }
    finally { ObroVia.adNetworkTestMode.value = before; }
    Assert.Contains(DConsole.instance.commands, c => c.group == "Android" && c.name == "Install Referrer");
    // Tapping the scenario's sequence opens the console, which reports a dconsole event.
    foreach (var s in AndroidScenario.sequence.sequence) AndroidScenario.tap(s);
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Any(e => e.type == "dconsole")));
  }

  [Fact]
  public void errorsInYourFaceShowsTheLoggedErrorsWhileEnabled() {
    var eiyf = new ErrorsInYourFace.Init(1000) { enabled = true };
    Debug.LogError("the level is broken");
    // While enabled, the overlay shows each logged error with its level, and disabling clears it.
    Assert.Contains("[Error] the level is broken", Assert.Single(ConfigScenario.overlay));
    eiyf.enabled = false;
    Assert.Empty(ConfigScenario.overlay);
  }
}
