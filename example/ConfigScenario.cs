/*
 * Drives the SDK's remote-config path and game start against local ConfigServer instances and
 * prints what each case yields. run builds one Crunchy collector, one recording GA client and one
 * analytics stack, then calls the sections in a fixed order that differs from their printed
 * numbers: gameStart, fetch, waitAndParse, subsystems, xpromo, obroVia. waitAndParse returns the
 * parse from its good-server, no-cache start, and xpromo and obroVia both work on that result.
 * Each case changes the server's delay, error status, geocode or headers, or disposes it, before
 * fetching through ObroViaLoader.startFetchConfigs. Crunchy events are counted from an index
 * remembered before a case, so each printout shows only what that case caused.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using Servers;
using Device = Android.Device;
using UnityEngine;
using Stage1 = com.beltelor.ObroVia.Init.ObroViaLoader.StartFetchConfigsStageResult;

// Remote config and the SDK start, case by case: the local config server is started, slowed, broken or stopped as each case needs.
public static class ConfigScenario {
  /// <summary>
  /// Starts each section on a fresh line so the cases stand apart in the console output.
  /// </summary>
  static void section(string name) => Console.WriteLine($"\n== {name}");
  static void say(string msg) => Console.WriteLine($"  {msg}");

  /// <summary>
  /// Each string becomes a Url, kept in the order given. checkHeaders goes to the fetcher with the
  /// list, and fetch's two no-X-Organization cases differ only in this flag.
  /// </summary>
  public static LORVARELConfigFetcherUrls urls(bool checkHeaders, params string[] urls) =>
    new LORVARELConfigFetcherUrls(urls.Select(u => new Url(u)).ToImmutableArray(), checkHeaders);

  // A copy of the example's config folder, with the given files written over it.
  public static string folderWith(params (string file, string json)[] files) {
    // A new GUID name for every call keeps each case's folder apart, so a file overwritten for one
    // case never reaches another.
    var dir = Path.Combine(Path.GetTempPath(), "obrovia-configs-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    // The copy comes first so the overrides below replace copied files of the same name. Files not
    // named keep the example's content.
    foreach (var f in Directory.GetFiles(GameScenario.configsFolder)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
    // For example, folderWith(("game.json", "{ \"lives\": \"many\" }")) gives a folder where only
    // game.json differs from the example's.
    foreach (var (file, json) in files) File.WriteAllText(Path.Combine(dir, file), json);
    return dir;
  }

  /// <summary>
  /// Every case in this class uses this stack. The GA, Firebase and Flurry clients are recording
  /// ones, and the Crunchy parameters point at the collector, so the scenario can read back what
  /// was reported.
  /// </summary>
  public static LORVARELAnalytics analytics(CrunchyCollector collector, RecordingGAClient ga) => new LORVARELAnalyticsStack(
    new LORVARELAnalyticsDependencies(ga, new RecordingFirebase(), new RecordingFlurry(),
      AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance),
    Log.d, Option<Duration>.None
  );

  // startFetchConfigs for the game config only, waiting for its answer.
  public static Option<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchGame(
    LORVARELAnalytics analytics, LORVARELConfigFetcherUrls urls, Duration timeout
  ) {
    // Only the game slot of the immediate configs is filled, and the obrovia and xpromo URLs are
    // None, so this fetches a single config. No cache is passed, so nothing is read from or
    // written to a cache.
    var stage1 = ObroViaLoader.startFetchConfigs(
      timeout, new GeocodeResult("lt").some(), new Age(12).some(),
      new ImmediateConfigsData<ImmediateConfigData>(
        Option<ImmediateConfigData>.None, new ImmediateConfigData("game", urls, new CfgVer("1"), new CfgSubVer(1)).some()
      ),
      Option<LORVARELConfigFetcherUrls>.None, Option<LORVARELConfigFetcherUrls>.None, analytics,
      Option<ICache<byte[]>>.None, LORVARELConfigFetcher.instance, Log.d
    );
    // game.get has a value because that slot was given Some above.
    var future = stage1.immediateCfgsData.game.get.future;
    AnalyticsScenario.waitFor(() => future.isCompleted);
    // future.value is an Option, None only if the future has not completed, which shortly prints
    // as "not completed".
    return future.value;
  }

  // Every config from the server, cached in the folder.
  public static Stage1 fetchAll(LORVARELAnalytics analytics, ConfigServer server, string cacheDir, float timeout = 10) =>
    ObroViaLoader.startFetchConfigs(
      new Duration((int) (timeout * 1000)), new GeocodeResult("lt").some(), Option<Age>.None, GameScenario.immediateConfigs(server),
      GameScenario.urls(server, "obrovia.json").some(), GameScenario.urls(server, "tlpxpromo.json").some(), analytics,
      F.some<ICache<byte[]>>(new FilesystemDataCache(cacheDir)), LORVARELConfigFetcher.instance, Log.d
    );

  /// <summary>
  /// Reads gameCommon's "music" as a bool and game's "lives" as an int, passing false and 3 beside
  /// the two parsers. waitAndParse feeds it a game.json whose lives is the string "many".
  /// </summary>
  public static ObroViaLoader.IParseConfigsStageResult<bool, int> parse(Stage1 stage1, LORVARELAnalytics analytics) =>
    stage1.parseConfigs(
      Config.configParser.flatMapTry((p, c) => c.getBool("music")), false, Config.configParser.flatMapTry((p, c) => c.getInt("lives")), 3,
      GeneratedBuildInfo.bundleIdentifier, analytics, Log.d, FallbackAdsCfg.empty
    );

  /// <summary>
  /// Flattens a fetch result to one line. None gives "not completed", a Failure lists its errors
  /// joined by "; ", and a success shows the trimmed JSON, the URL and the geocoding.
  /// GetLeftPart(UriPartial.Path) keeps scheme, host and path and drops the query string, which
  /// fetch prints separately.
  /// </summary>
  static string shortly(Option<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> result) =>
    result.fold("not completed", e => e.fold(
      f => $"Failure with {f.errors.Length} error(s): {string.Join("; ", f.errors)}",
      c => $"got {c.configJson.json.Trim()} from {c.configJson.url.url.GetLeftPart(UriPartial.Path)}, ipGeocoding {c.ipGeocoding}"
    ));

  /// <summary>
  /// Lists the events of one type from index from onward, each as its kind and name query values
  /// joined by "/". Passing the count taken before a case keeps earlier events out.
  /// </summary>
  static string crunchy(CrunchyCollector collector, string type, int from = 0) => string.Join(", ", collector.events.Skip(from)
    .Where(e => e.type == type).Select(e => string.Join("/", e.query.Where(kv => kv.Key == "kind" || kv.Key == "name").Select(kv => kv.Value))));

  // The latest registered command of that name: each start of this scenario registers its own.
  public static object dconsole(string group, string name) =>
    DConsole.instance.commands.Last(c => c.group == group && c.name == name).run();

  // What the Errors In Your Face overlay shows, while it is on screen.
  public static string[] overlay =>
    UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.name == "ErrorsInYourFace").Select(t => t.text).ToArray();

  public static void run() {
    // Every section below runs with the device state this call sets up.
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    // Each ERROR-level log entry is echoed with its tags, so errors caused by the cases show
    // inline with the other output.
    Log.onLogEvent += e => { if (e.level == Log.Level.ERROR) say($"logged error: {e.entry.message} tags [{string.Join(", ", e.entry.tags)}]"); };
    // using disposes the collector when run returns, after every section has finished.
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    var ga = new RecordingGAClient();
    var analytics = ConfigScenario.analytics(collector, ga);
    // waitAndParse and subsystems share this one cache folder, so files written by one start are
    // what a later start finds.
    var cacheDir = Path.Combine(Path.GetTempPath(), "obrovia-config-cache-" + Guid.NewGuid().ToString("N"));
    // Runs gameStart first; stage2 is the good-server, no-cache parse kept by waitAndParse, reused
    // by xpromo and obroVia.
    gameStart(analytics, collector);
    fetch(analytics, collector);
    var stage2 = waitAndParse(analytics, collector, cacheDir);
    subsystems(analytics, collector, cacheDir);
    xpromo(stage2);
    obroVia(analytics, collector, ga, stage2);
    // Removes the referrer that gameStart stored, so the shared preferences hold none after the
    // scenario.
    Device.sharedPreferences("LORVAREL").edit().remove("referrer").commit();
  }

  static void gameStart(LORVARELAnalytics analytics, CrunchyCollector collector) {
    section("6. ObroVia.gameStart");
    // Sets the log level read at start to INFO. The end of this method puts it back to None and
    // Log.d back to DEBUG for the later sections.
    ReadLogLevel.level.value = Log.Level.INFO.some();
    // The reported flag is cleared and a referrer string is stored, so gameStart has a referrer to
    // report. The wait below expects it as a Crunchy "referrer" event.
    LORVARELAnalyticsReportReferrer.referrerReported.value = false;
    Device.sharedPreferences("LORVAREL").edit().putString("referrer", "utm_source=config-scenario&utm_medium=cpc").commit();
    // Declares only coarse location, with a Grant answer ready, so gameStart's permission request
    // has a dialog to show and a grant to receive once tapDialogButton answers it.
    Device.declaredPermissions = new() { "android.permission.ACCESS_COARSE_LOCATION" };
    Device.permissionAnswers["android.permission.ACCESS_COARSE_LOCATION"] = Device.PermissionAnswer.Grant;
    // The game starts as a release build.
    Debug.isDebugBuild = false;
    var started = ObroVia.gameStart(analytics, AndroidScenario.explanations().some());
    // Put back at once, so only the gameStart call runs as a release build.
    Debug.isDebugBuild = true;
    // started is printed before the dialog button is tapped and again after, which shows whether
    // completion waits on the dialog.
    say($"log level read: {Log.d.level}; permissions asked with dialog '{Device.shownDialog?.title}', started: {started.isCompleted}");
    Device.tapDialogButton();
    // The referrer and texture-support events reach the collector asynchronously, so the wait
    // covers them as well as the start.
    AnalyticsScenario.waitFor(() => started.isCompleted && collector.events.Any(e => e.type == "referrer") && collector.events.Any(e => e.type == "texture-support"));
    say($"after OK: started {started.isCompleted}, granted {string.Join(", ", Device.grantedPermissions)}");
    say($"Sentry static tags: {string.Join(", ", Android.com.beltelor.sentry_android.SentryAndroidBridge.staticTags.Select(kv => $"{kv.Key}={kv.Value}"))}");
    foreach (var e in collector.events.Where(e => e.type == "texture-support" || e.type == "referrer"))
      say($"Crunchy got {e.type}: {e.rawQuery.Split("&crunchy_ver")[0]}");
    DConsole.instance.show();
    say($"ErrorsInYourFace entries: {string.Join(", ", DConsole.instance.commands.Where(c => c.group == "ErrorsInYourFace").Select(c => c.name))}");
    // An error logged after a release-build start checks the overlay. overlay finds text objects
    // named ErrorsInYourFace, so "hidden" means none exist.
    Debug.LogError("an error in a release build");
    say($"Errors In Your Face overlay after an error, in a release build: {(overlay.Length > 0 ? "shown" : "hidden")}");
    // A second gameStart shows whether it completes at once, and counting texture-support events
    // shows whether that report is sent again.
    var again = ObroVia.gameStart(analytics, AndroidScenario.explanations().some());
    say($"second gameStart: completed at once {again.isCompleted}, Crunchy texture-support events {collector.events.Count(e => e.type == "texture-support")}");
    // Undoes the log level forced at the top of this method.
    ReadLogLevel.level.value = Option<Log.Level>.None;
    Log.d.level = Log.Level.DEBUG;
  }

  static void fetch(LORVARELAnalytics analytics, CrunchyCollector collector) {
    section("1. Fetch configs");
    // using disposes the live server when fetch returns.
    using var server = new ConfigServer(GameScenario.configsFolder);
    // Disposed at once, before any fetch, so dead.url names a server that is no longer running,
    // for the cases that mix in a dead URL.
    var dead = new ConfigServer(GameScenario.configsFolder);
    dead.Dispose();
    var game = server.url + "game.json";
    say(shortly(fetchGame(analytics, urls(true, game), Duration.fromSeconds(5))));
    // Prints the query string of the last request the server received, which shortly strips from
    // the URL.
    say($"query: {server.requests.Last().rawQuery}");
    // Only this fetch runs as a release build; the line after it sets debug again.
    Debug.isDebugBuild = false;
    say($"a release build fetches {fetchGame(analytics, urls(true, game), Duration.fromSeconds(5)).get.rightValue.get.configJson.url.url}");
    Debug.isDebugBuild = true;
    // The dead URL comes first, so the result shows whether the fetcher goes on to the live one.
    say("a dead URL beside a live one: " + shortly(fetchGame(analytics, urls(true, dead.url + "game.json", game), Duration.fromSeconds(5))));
    // The server's geocode value goes out as the X-IP-Geocode header, and shortly prints the
    // ipGeocoding the fetcher took from it.
    server.ipGeocode = "DE";
    say("X-IP-Geocode DE: " + shortly(fetchGame(analytics, urls(true, game), Duration.fromSeconds(5))));
    // Without the organization header, the same fetch runs once with header checks on and once
    // with them off.
    server.sendOrganizationHeader = false;
    say("no X-Organization, headers checked: " + shortly(fetchGame(analytics, urls(true, game), Duration.fromSeconds(5))));
    say("no X-Organization, not checked: " + shortly(fetchGame(analytics, urls(false, game), Duration.fromSeconds(5))));
    server.sendOrganizationHeader = true;
    // A 2 s delay against a 0.5 s timeout makes the fetch end by timeout. The delay is set back to
    // zero before the next case.
    server.delay = TimeSpan.FromSeconds(2);
    say("server 2 s late, timeout 0.5 s: " + shortly(fetchGame(analytics, urls(true, game), new Duration(500))));
    server.delay = TimeSpan.Zero;
    server.errorStatus = 500;
    // Counted before the case, so the Crunchy printout below covers only this case's config
    // events.
    var from = collector.events.Count;
    // Status 500 on the live server, a dead URL and a missing file make every listed URL fail.
    say("every URL fails: " + shortly(fetchGame(analytics, urls(true, game, dead.url + "game.json", server.url + "missing.json"), Duration.fromSeconds(5))));
    AnalyticsScenario.waitFor(() => collector.events.Skip(from).Count(e => e.type == "config") >= 2);
    say($"Crunchy got config: {crunchy(collector, "config", from)}");
  }

  static ObroViaLoader.IParseConfigsStageResult<bool, int> waitAndParse(LORVARELAnalytics analytics, CrunchyCollector collector, string cacheDir) {
    section("2. Wait for the configs; 3. parse with net, cache, defaults");
    // A game config whose lives value is a string, for the case where the game config does not
    // parse.
    var brokenGame = folderWith(("game.json", "{ \"lives\": \"many\" }"));
    Stage1 stage1;
    ObroViaLoader.IParseConfigsStageResult<bool, int> stage2;
    // Shared by every case. It assigns the captured stage1 and stage2, times
    // waitForImmediateCfgEnumerator in real seconds, then parses and prints the values and the
    // cache files. The wait is given 500 ms when a config is cached and 2000 ms when not; both are
    // shorter than the 3 s delay used by the late-server cases.
    void startAndWait(ConfigServer server, string what) {
      stage1 = fetchAll(analytics, server, cacheDir);
      var started = Time.realtimeSinceStartup;
      GameScenario.runCoroutine(stage1.waitForImmediateCfgEnumerator(
        TimeContext.DEFAULT.passedSinceStartup, cached => new Duration(cached ? 500 : 2000), Log.d
      ));
      say($"{what}: the wait ended after {Time.realtimeSinceStartup - started:0.0} s, " +
        $"cached {string.Join(", ", stage1.immediateCfgsData.Select(c => $"{c.name}={c.cached}"))}, " +
        $"completed {string.Join(", ", stage1.immediateCfgsData.Select(c => $"{c.name}={c.future.isCompleted}"))}");
      var from = collector.events.Count;
      stage2 = parse(stage1, analytics);
      // parse's reports arrive asynchronously, so the printout waits for at least two config
      // events after the parse.
      AnalyticsScenario.waitFor(() => collector.events.Skip(from).Count(e => e.type == "config") >= 2);
      say($"  parsed music={stage2.immediateConfigs.gameCommon}, lives={stage2.immediateConfigs.game}; Crunchy: {crunchy(collector, "config", from)}; " +
        $"cache files: {string.Join(", ", Directory.GetFiles(cacheDir).Select(Path.GetFileName).OrderBy(n => n))}");
    }
    // The broken server is disposed after its single case, and the cache folder is still new at
    // this point.
    using (var server = new ConfigServer(brokenGame)) startAndWait(server, "a game config that does not parse, no cache");
    // Not in a using, because this server is disposed partway through to play a later start with
    // it down.
    var good = new ConfigServer(GameScenario.configsFolder);
    startAndWait(good, "a good server, no cache");
    // keep holds the good-server, no-cache parse. That is what this method returns, not the last
    // case's parse.
    var keep = stage2;
    // Waits for the obrovia and xpromo fetches of that start to finish as well, before the server
    // is slowed.
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted && stage1.xpromoConfigJsonF.isCompleted);
    good.delay = TimeSpan.FromSeconds(3);
    startAndWait(good, "the server 3 s late, with a cache");
    // Disposed, but startAndWait still uses its URL, so the next start finds the server down and
    // only the cache to go on.
    good.Dispose();
    startAndWait(good, "the next start with the server down");
    // Single throws unless the folder holds exactly one game-* file. Its content is replaced with
    // text the cache did not write.
    File.WriteAllText(Directory.GetFiles(cacheDir, "game-*").Single(), "not what the cache writes");
    startAndWait(good, "a corrupt game cache file");
    // Empties the cache, so the last case starts with nothing cached and the server 3 s late.
    foreach (var f in Directory.GetFiles(cacheDir)) File.Delete(f);
    using (var late = new ConfigServer(GameScenario.configsFolder)) {
      late.delay = TimeSpan.FromSeconds(3);
      startAndWait(late, "no cache and the server 3 s late");
    }
    return keep;
  }

  static void subsystems(LORVARELAnalytics analytics, CrunchyCollector collector, string cacheDir) {
    section("4. Delayed subsystems");
    using var server = new ConfigServer(GameScenario.configsFolder);
    // A 1 s delay makes sure the first tryInit calls happen before the configs arrive.
    server.delay = TimeSpan.FromSeconds(1);
    var stage1 = fetchAll(analytics, server, cacheDir);
    var stage2 = parse(stage1, analytics);
    var from = collector.events.Count;
    say($"before the configs arrive: obrovia {stage2.lorvarelCfgSubsystem.tryInit()}, xpromo {stage2.lorvarelXPromoCfgSubsystem.tryInit()}");
    // Derives a subsystem named Links from the obrovia config's web link. It is tried only after
    // the configs arrive.
    var chained = stage2.lorvarelCfgSubsystem.map("Links", cfg => cfg.links.web.some());
    DConsole.instance.show();
    say($"debug console: current {dconsole("lorvarelCfgSubsystem", "current")}");
    // Both obrovia and xpromo fetches must finish before tryInit is tried again through the debug
    // console.
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted && stage1.xpromoConfigJsonF.isCompleted);
    say($"after they arrive: obrovia {dconsole("lorvarelCfgSubsystem", "try init")} (debug console 'try init'), " +
      $"xpromo {stage2.lorvarelXPromoCfgSubsystem.tryInit().map(x => $"{x.apps.Length} app(s)")}");
    say($"debug console: current {dconsole("lorvarelCfgSubsystem", "current")}");
    say($"{chained.name}: {chained.tryInit()}");
    // An obrovia.json holding only a sub-version, for a config that does not parse.
    var broken = folderWith(("obrovia.json", "{ \"sub-version\": 1 }"));
    using var brokenServer = new ConfigServer(broken);
    // Empties the cache so no good obrovia copy from the earlier start is present.
    foreach (var f in Directory.GetFiles(cacheDir)) File.Delete(f);
    var stage1b = fetchAll(analytics, brokenServer, cacheDir);
    var stage2b = parse(stage1b, analytics);
    AnalyticsScenario.waitFor(() => stage1b.obroViaConfigJsonF.isCompleted);
    // tryInit is called twice to show what a second call gives after a failed one.
    say($"an obrovia config that does not parse: tryInit {stage2b.lorvarelCfgSubsystem.tryInit()}, again {stage2b.lorvarelCfgSubsystem.tryInit()}");
    // At least seven subsystem events since from are awaited, covering the good and the broken
    // starts.
    AnalyticsScenario.waitFor(() => collector.events.Skip(from).Count(e => e.type == "subsystem") >= 7);
    say($"Crunchy got subsystem: {crunchy(collector, "subsystem", from)}");
    say($"Crunchy got config: {crunchy(collector, "config", from)}");
  }

  static void xpromo(ObroViaLoader.IParseConfigsStageResult<bool, int> stage2) {
    section("5. XPromo config");
    // get needs the kept stage2's xpromo subsystem to have a value by now. It was fetched by the
    // good start whose completion waitAndParse waited for.
    var x = stage2.lorvarelXPromoCfgSubsystem.tryInit().get;
    foreach (var app in x.apps)
      say($"{app.name} ({app.bundleIdentifier}): icon {app.iconUrl}, promo {string.Join(", ", app.promoImageUrls.Select(p => $"{p.main} / {p.thumbnail}"))}");
    var json = File.ReadAllText(Path.Combine(GameScenario.configsFolder, "tlpxpromo.json"));
    // Puts an app entry carrying a pkg value at the head of the apps array by string replacement.
    // The JSON file must contain the exact text "apps": [ for the entry to be added.
    var withSelf = Config.parseJson(json.Replace("\"apps\": [", "\"apps\": [" +
      "{ \"name\": \"ObroVia\", \"icon\": \"o.png\", \"description\": \"d\", \"tag-line\": \"t\", \"pkg\": \"com.beltelor.obrovia\", " +
      "\"url\": \"https://play.example/o\", \"promo-pics\": [], \"is-ad\": true },")).rightValue.get;
    var baseUrl = new Url("http://127.0.0.1/configs-v2/");
    // Parses once with no bundle identifier and once with the game's own, printing the app count
    // and then the identifiers, to show whether the game's own entry is left out.
    say($"apps with the game's own bundle listed: {withSelf.eitherAs(TLPXPromoConfig.parser(baseUrl, Option<string>.None)).rightValue.get.apps.Length}, " +
      $"parsed for {GeneratedBuildInfo.bundleIdentifier}: " +
      string.Join(", ", withSelf.eitherAs(TLPXPromoConfig.parser(baseUrl, GeneratedBuildInfo.bundleIdentifier.some())).rightValue.get.apps.Select(a => a.bundleIdentifier)));
    // Replace changes every "pkg" key, so no app keeps a pkg field, and leftValue is the parse
    // error.
    var noPkg = Config.parseJson(json.Replace("\"pkg\"", "\"package\"")).rightValue.get;
    say($"an app without pkg: {noPkg.eitherAs(TLPXPromoConfig.parser(baseUrl, Option<string>.None)).leftValue.get}");
    // A promo image with only main and no thumb, parsed to its error.
    say($"PromoImageUrls without thumb: {Config.parseJson("{\"main\": \"m.png\"}").rightValue.get.eitherAs(PromoImageUrls.parser(baseUrl)).leftValue.get}");
    // Removes the stored value under the first app's bundle identifier plus XPromoButton, so isNew
    // starts from nothing stored.
    PlayerPrefs.DeleteKey($"{x.apps[0].bundleIdentifier}XPromoButton");
    var stateful = new XPromoGridButtonStatefulSettings(x.apps[0], false, false);
    say($"stateful: new {stateful.isNew.value}; marked seen");
    // Marks the button seen. A new instance for the same app then shows whether that value was
    // kept.
    stateful.isNew.value = false;
    say($"stateful on the next load: new {new XPromoGridButtonStatefulSettings(x.apps[0], false, false).isNew.value}");
  }

  static void obroVia(LORVARELAnalytics analytics, CrunchyCollector collector, RecordingGAClient ga, ObroViaLoader.IParseConfigsStageResult<bool, int> stage2) {
    section("7. new ObroVia");
    // Emptied first, so the before and after prints show what applying the obrovia config puts in
    // the GA whitelist.
    LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet<string>.Empty;
    var obrovia = new ObroVia(false, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance, sleepTimeout: 30);
    say($"landscape: autorotate left {Screen.autorotateToLandscapeLeft}, portrait {Screen.autorotateToPortrait}; sleep timeout {Screen.sleepTimeout}");
    say($"GA whitelist before the config: [{string.Join(", ", LORVARELAnalyticsSettings.instance.gaWhitelist.value)}]");
    // Reported while the whitelist is empty; the GA hit count shows whether it got through.
    analytics.report(new AE_DConsoleInvoked());
    say($"GA hits for dconsole_invoked before: {ga.hits.Count}");
    // Applying the config happens here, between the two reports.
    stage2.lorvarelCfgSubsystem.tryInit();
    say($"GA whitelist after: [{string.Join(", ", LORVARELAnalyticsSettings.instance.gaWhitelist.value)}]");
    analytics.report(new AE_DConsoleInvoked());
    // Waits until Crunchy holds exactly two dconsole events, one for each report.
    AnalyticsScenario.waitFor(() => collector.events.Count(e => e.type == "dconsole") == 2);
    var from = collector.events.Count;
    // Taps the debug sequence, which should open the console and report one more dconsole event.
    foreach (var s in AndroidScenario.sequence.sequence) AndroidScenario.tap(s);
    AnalyticsScenario.waitFor(() => collector.events.Skip(from).Any(e => e.type == "dconsole"));
    say($"the debug mouse sequence opens the console ({AndroidScenario.entries.Length} entries); Crunchy got: " +
      string.Join(", ", collector.events.Skip(from).Select(e => e.type)));
    foreach (var group in new[] { "ObroVia", "ObroVia - Errors", "ObroVia - Ads", "devForceInitAdNetworks", "Android" }) {
      // Entry names take the form group/label, and the prefix is cut from each label. For example,
      // with 11 labels the line shows eight and then " (+3)".
      var labels = AndroidScenario.entries.Where(b => b.name.StartsWith(group + "/")).Select(b => AndroidScenario.label(b).Substring(group.Length + 1)).ToArray();
      say($"{group}: {string.Join(", ", labels.Take(8))}{(labels.Length > 8 ? $" (+{labels.Length - 8})" : "")}");
    }
    // Saved before clicking entries that change these two values, and put back after the loop.
    var (testMode, forced) = (ObroVia.adNetworkTestMode.value, com.beltelor.ObroVia.AdNetworks.AdNetworkProvider.devForceInitAdNetworks.value);
    foreach (var entry in new[] {
      "ObroVia/App Version", "ObroVia/LORVARELConfig Version", "ObroVia/Analytics ID", "ObroVia/Config geocoding result",
      "ObroVia/GA whitelist", "ObroVia/Clear PlayerPrefs", "ObroVia - Errors/Throw exception", "ObroVia - Ads/adNetworkTestMode",
      "devForceInitAdNetworks/TestNetwork", "Android/Install Referrer"
    }) {
      AndroidScenario.click(entry);
      say($"click {AndroidScenario.consoleOutput}");
    }
    say($"devForceInitAdNetworks now [{string.Join(", ", com.beltelor.ObroVia.AdNetworks.AdNetworkProvider.devForceInitAdNetworks.value)}]");
    (ObroVia.adNetworkTestMode.value, com.beltelor.ObroVia.AdNetworks.AdNetworkProvider.devForceInitAdNetworks.value) = (testMode, forced);
    // The Enabled now entry is clicked once before the error is logged and once after, with the
    // overlay checked in between.
    AndroidScenario.click("ErrorsInYourFace/Enabled now");
    AndroidScenario.click("ObroVia - Errors/Log error msg");
    // Single throws unless exactly one overlay text object exists. The last non-empty line is
    // printed along with the line count.
    say($"Errors In Your Face overlay, last of {overlay.Single().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length} lines: " +
      overlay.Single().TrimEnd().Split('\n').Last());
    AndroidScenario.click("ErrorsInYourFace/Enabled now");
    say($"click ErrorsInYourFace/Enabled now, which reads [{AndroidScenario.label(AndroidScenario.entries.Last(b => b.name == "ErrorsInYourFace/Enabled now"))}]: " +
      $"overlay {(overlay.Length > 0 ? "shown" : "hidden")}");
    // Close should remove the console view, which the printout checks.
    AndroidScenario.click("Close");
    say($"Close: console {(AndroidScenario.consoleView ? "shown" : "gone")}");
  }
}
