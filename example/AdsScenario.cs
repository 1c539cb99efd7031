/*
 * Boots the SDK's ads against a local config server and prints what the ads do when a game calls
 * them. writeConfigs copies the served configs into a temp folder and rewrites obrovia.json so the
 * chosen kinds' waterfalls hold only the chosen networks. session then resets the device, serves
 * that folder, boots with printing muted, replays the ads events seen during boot, runs a body and
 * stops the ads. run either plays one network in one kind from the command line or hands over to
 * AdsJobs. The Fake classes' static switches, Application fields and
 * AdNetworkProvider.devForceInitAdNetworks outlive a session, so a later session sees them until
 * something sets them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.FallbackAds.controllers;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.ObroVia.Init;
using Servers;
using UnityEngine;

// The game starts as in `game`, then shows ads as a game would. With `--network <name> --kind <kind> [--no-fill] [--skip]` the
// config server serves an obrovia config whose <kind> waterfall (or offerwall list) holds only that network, merged
// with Servers/configs/ad-networks/<family>.json (the network's own keys, e.g. loopme.json for loopme3 and youappi.json
// for youappi-video) when that file exists.
public static class AdsScenario {
  /// <summary>
  /// The values --kind accepts; show switches on the same strings, and writeConfigs maps every one
  /// but "offerwall" to a waterfall key.
  /// </summary>
  public static readonly string[] kinds = { "interstitial", "rewarded", "banner", "offerwall" };

  /// <summary>
  /// Prefixes real time since startup, two decimals in a six-wide field, so 1.5 s prints as "[
  /// 1.50s] msg".
  /// </summary>
  static void say(string msg) => Console.WriteLine($"[{Time.realtimeSinceStartup,6:0.00}s] {msg}");

  // Prints every event the SDK reports, then passes it on.
  public class PrintingAnalytics : LORVARELAnalytics {
    /// <summary>
    /// Receives every event after it is recorded, so the SDK still gets the wrapped stack's report.
    /// </summary>
    readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Every reported event in order, including those from boot while print is off; waitForFetch
    /// and AdsJobs.waitFetch scan this list.
    /// </summary>
    public readonly List<IAnalyticsEvent> events = new();
    /// <summary>
    /// session turns this off for the boot and on again afterwards, then replays only the
    /// AE_LORVARELAds events from the list.
    /// </summary>
    public bool print = true;
    public PrintingAnalytics(LORVARELAnalytics analytics) { this.analytics = analytics; }

    /// <summary>
    /// Records first, prints only when print is on, then forwards, so the caller gets the wrapped
    /// stack's report and its crunchyResult.
    /// </summary>
    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      events.Add(data);
      if (print) say($"   event {describe(data)}");
      return analytics.report(data);
    }
  }

  // An event's fields, and the fields of values that have no text of their own.
  public static string describe(object evt) =>
    evt.GetType().Name + "(" + string.Join(", ", evt.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
      .Select(f => $"{f.Name.Replace("k__BackingField", "").Trim('<', '>')}={value(f.GetValue(evt))}")) + ")";

  /// <summary>
  /// Option values are unwrapped through dynamic, recursively, into Some(...) or None. A value
  /// whose ToString gives just its type name is expanded field by field with describe, so nested
  /// data prints its contents; null prints as an empty string.
  /// </summary>
  static string value(object v) {
    if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(Option<>))
      return ((dynamic) v).isSome ? $"Some({value(((dynamic) v).get)})" : "None";
    return v != null && v.ToString() == v.GetType().ToString() ? describe(v) : $"{v}";
  }

  // A network by its enum or config name, among those the SDK has an adapter for.
  public static AdNetwork network(string name) =>
    AdNetworkProvider.factories.Select(f => (AdNetwork?) f.adNetwork).FirstOrDefault(n =>
      string.Equals(n.ToString(), name, StringComparison.OrdinalIgnoreCase) || AdNetwork_.map[n.Value] == name
    ) ?? throw new ArgumentException(
      $"no ad network '{name}'; known: {string.Join(", ", AdNetworkProvider.factories.Select(f => f.adNetwork))}"
    );

  // A copy of the served configs where the kinds' waterfalls (the others empty) have only these networks, once each;
  // `edit` changes the obrovia config further.
  public static string writeConfigs(string[] kinds, AdNetwork[] networks, Act<JsonObject> edit = null) {
    // A GUID in "N" format gives a 32-hex-digit folder name, so each session gets a folder of its
    // own; session deletes it when its body returns.
    var folder = Path.Combine(Path.GetTempPath(), "obrovia-ads-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(folder);
    // Every served file is copied first, so only obrovia.json differs from
    // GameScenario.configsFolder.
    foreach (var file in Directory.GetFiles(GameScenario.configsFolder)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
    // The rewrite starts from the original obrovia.json in the served folder, not from the copy.
    var cfg = JsonNode.Parse(File.ReadAllText(Path.Combine(GameScenario.configsFolder, "obrovia.json"))).AsObject();
    // One entry per element of networks, in the given order, each named by its config name from
    // AdNetwork_.map.
    JsonArray entries(Fn<string, JsonObject> entry) => new(networks.Select(n => (JsonNode) entry(AdNetwork_.map[n])).ToArray());
    // The interstitials, banners and rewarded objects must each already hold a "waterfall". A kind
    // not asked for gets an empty networks array, so kinds { "rewarded" } leaves interstitials and
    // banners with no networks.
    foreach (var (key, kind) in new[] { ("interstitials", "interstitial"), ("banners", "banner"), ("rewarded", "rewarded") })
      cfg[key]["waterfall"]["networks"] = kinds.Contains(kind) ? entries(n => new JsonObject { ["ad-net"] = n, ["times"] = 1 }) : new JsonArray();
    // The offerwalls list is replaced only when "offerwall" is asked for; otherwise it stays as
    // served.
    if (kinds.Contains("offerwall")) cfg["offerwalls"] = entries(n => new JsonObject { ["name"] = n, ["weight"] = 1 });
    // Each network's family file is merged key by key at the top level, overwriting keys that are
    // already there. A later network wins on a shared key. DeepClone is needed because a
    // System.Text.Json node that already has a parent cannot be added to another.
    foreach (var n in networks) {
      var own = networkConfigFile(n);
      if (File.Exists(own))
        foreach (var kv in JsonNode.Parse(File.ReadAllText(own)).AsObject().ToList()) cfg[kv.Key] = kv.Value.DeepClone();
    }
    // The edit runs last, so it sees the new waterfalls and merged keys and can override them;
    // AdsJobs uses it for cooldowns, timeouts and extra entries.
    edit?.Invoke(cfg);
    File.WriteAllText(Path.Combine(folder, "obrovia.json"), cfg.ToJsonString());
    return folder;
  }

  // The served file of the network's keys, one for its family.
  public static string networkConfigFile(AdNetwork n) => Path.Combine(
    GameScenario.configsFolder, "ad-networks", Regex.Replace(AdNetwork_.map[n], "(-video)?[0-9]*$", "") + ".json"
  );

  // Every ad SDK stand-in's `noFill` switch (the XxxFake classes).
  public static void setNoFill(bool noFill) => setSwitch("noFill", noFill);

  // Every ad SDK stand-in's `userSkips` switch: rewarded videos are closed before their end.
  public static void setUserSkips(bool skips) => setSwitch("userSkips", skips);

  /// <summary>
  /// Scans every type in ConfigServer's assembly whose name ends in "Fake" and sets the public
  /// static field of that name where one exists. Types without the field are skipped by the ?.
  /// operator. The value stays set for the rest of the process until set again.
  /// </summary>
  static void setSwitch(string name, bool on) {
    foreach (var type in typeof(ConfigServer).Assembly.GetTypes().Where(t => t.Name.EndsWith("Fake")))
      type.GetField(name, BindingFlags.Public | BindingFlags.Static)?.SetValue(null, on);
  }

  /// <summary>
  /// Both controllers are created once here. Each lambda in the returned cfg maps the same creation
  /// result to its interstitialFn or bannerShowHideFn whenever the SDK asks.
  /// </summary>
  public static FallbackAdsCfg fallbackAds(LORVARELAnalytics analytics) {
    var interstitial = FallbackInterstitialAdsController.createFromResources(TimingNoOp.instance, analytics);
    var banner = FallbackBannerAdsController.createFromResources(TimingNoOp.instance);
    return new FallbackAdsCfg(() => interstitial.map(c => c.interstitialFn), () => banner.map(c => c.bannerShowHideFn));
  }

  // The game's start up to initLORVARELAds(...).tryInit(), against the config server.
  public static Option<LORVARELAds> boot(
    ConfigServer server, LORVARELAnalytics analytics, FallbackAdsCfg fallback, bool somethingEverPurchased = false
  ) {
    // The same debug log goes to every stage, so --logs shows the whole boot.
    var log = Log.d;
    // Stage one starts fetching the configs with a 10-second timeout, geocode result "lt" and no
    // age, from the local server's URLs for obrovia.json and tlpxpromo.json.
    var stage1 = ObroViaLoader.startFetchConfigs(
      Duration.fromSeconds(10), new GeocodeResult("lt").some(), Option<Age>.None, GameScenario.immediateConfigs(server),
      GameScenario.urls(server, "obrovia.json").some(), GameScenario.urls(server, "tlpxpromo.json").some(), analytics, log
    );
    // The coroutine is run to its end before parsing; the wait function ignores whether a cached
    // config exists and always allows 10 seconds.
    GameScenario.runCoroutine(stage1.waitForImmediateCfgEnumerator(
      TimeContext.DEFAULT.passedSinceStartup, cached => Duration.fromSeconds(10), log
    ));
    // Stage two parses the fetched configs with the game's own "music" and "lives" parsers and the
    // given fallback ads config.
    var stage2 = stage1.parseConfigs(
      Config.configParser.map(c => c.getBool("music")), false, Config.configParser.map(c => c.getInt("lives")), 3,
      GeneratedBuildInfo.bundleIdentifier, analytics, log, fallback
    );
    // Waits, within waitFor's bound of about 5 seconds, for the obrovia config future. The result
    // is not checked, so boot goes on even if the future is still open.
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted);
    // ObroVia gets stage two's config subsystem future, not a finished config.
    var obrovia = new ObroVia(true, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance);
    // No earlier ads instance and no gender or age targeting are passed. tryInit's Option is what
    // session hands to the body, and job 1 prints it for the case somethingEverPurchased is true.
    return stage2.initLORVARELAds(
      obrovia, TimingNoOp.instance, Option<LORVARELAds>.None, new AdTargetingData(Option<Gender>.None, Option<Age>.None),
      log, analytics, () => somethingEverPurchased
    ).tryInit();
  }

  /// <summary>
  /// The stack a game builds, with recording back ends, the collector's Crunchy parameters and no
  /// keep-alive period, wrapped so every event is recorded and printed.
  /// </summary>
  public static PrintingAnalytics analytics(CrunchyCollector collector) => new PrintingAnalytics(new LORVARELAnalyticsStack(
    new LORVARELAnalyticsDependencies(new RecordingGAClient(), new RecordingFirebase(), new RecordingFlurry(),
      AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance),
    Log.d, Option<Duration>.None
  ));

  // Waits until the network's fetch for the ad type ends (Done, NoFill, Fail or Delayed).
  static bool waitForFetch(PrintingAnalytics analytics, AdNetwork network) =>
    AnalyticsScenario.waitFor(() => analytics.events.OfType<AE_LORVARELAds_AdFetch>().Any(e =>
      e.network == network && e.kind != AdFetchReportState.Start
    ));

  /// <summary>
  /// Drives one kind as a game would and prints what each call returned. An unknown kind only runs
  /// the trailing frames, which let callbacks after a show arrive before the session stops the ads.
  /// </summary>
  public static void show(LORVARELAds ads, string kind) {
    switch (kind) {
      case "interstitial":
        say($"   showInterstitial: {ads.showInterstitial("main-menu")}");
        break;
      case "rewarded":
        say($"   rewardedAdAvailable: {ads.rewardedAdAvailable.value}");
        // The preset answer is set before the show; job 4 sets it to true and then false, and
        // prints videoWatched each time.
        com.beltelor.LORVARELLib.devel_utils.DevelQuestion.answer = true.some();
        var rewarded = ads.showRewarded("shop");
        say($"   showRewarded: {rewarded.map(r => r.network)}");
        // The loop runs only when showRewarded returned Some; it waits for videoWatched to
        // complete before printing it.
        foreach (var r in rewarded) {
          AnalyticsScenario.waitFor(() => r.videoWatched.isCompleted);
          say($"   videoWatched: {r.videoWatched.value}");
        }
        break;
      case "banner":
        say($"   bannerLoaded: {ads.bannerLoaded}");
        say($"   showBanner: {ads.showBanner("level")}, bannerShowing: {ads.bannerShowing.value}");
        // The banner stays up for 60 frames before hideBanner, so bannerShowing is read after a
        // shown period.
        EngineHost.frames(60);
        ads.hideBanner();
        say($"   hideBanner: bannerShowing: {ads.bannerShowing.value}");
        break;
      case "offerwall":
        // A loop over the Option, so nothing runs when there is no offerwall.
        foreach (var offerwall in ads.offerwall) {
          var o = offerwall.strict;
          say($"   offerwall of {o.network}: {o}");
          // Two shapes: one the game shows itself, checked with isReady, and one the SDK enables
          // and later disables after 60 frames.
          o.fns.voidFold(
            game => { say($"   isReady: {game.isReady.value}"); game.show(); say("   shown"); },
            sdk => { sdk.enable(); say("   enabled"); EngineHost.frames(60); sdk.disable(); say("   disabled"); }
          );
        }
        if (ads.offerwall.isNone) say("   no offerwall");
        break;
    }
    EngineHost.frames(120);
  }

  // One start of the game on a fresh device: `setup` prepares the device, the config server serves the kinds'
  // waterfalls with these networks, and `body` plays the game's part; the ads are stopped afterwards.
  public static void session(
    string title, string[] kinds, AdNetwork[] networks, Act<Option<LORVARELAds>, PrintingAnalytics> body,
    Action setup = null, Act<JsonObject> edit = null, bool withFallback = false, bool somethingEverPurchased = false
  ) {
    // The device reset comes before setup, so setup can override its Android and non-editor
    // defaults, as onIPhone and job 1's editor start do.
    AndroidScenario.startOnDevice();
    setup?.Invoke();
    Console.WriteLine($"\n== {title}");
    var folder = writeConfigs(kinds, networks, edit);
    // using var disposes the server and collector when the method ends, after the ads are stopped
    // and the folder is deleted.
    using var server = new ConfigServer(folder);
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    var analytics = AdsScenario.analytics(collector);
    analytics.print = false;
    var ads = boot(server, analytics, withFallback ? fallbackAds(analytics) : FallbackAdsCfg.empty, somethingEverPurchased);
    analytics.print = true;
    foreach (var e in analytics.events.Where(e => e.GetType().Name.StartsWith("AE_LORVARELAds"))) say($"   event {describe(e)}");
    body(ads, analytics);
    // A loop over the Option: suicide is called only when boot gave ads, even if the body already
    // called it, as job 9 does.
    foreach (var a in ads) a.suicide();
    Directory.Delete(folder, true);
  }

  // One network in one kind's waterfall.
  static void runNetwork(string name, string kind, bool noFill) {
    // Throws ArgumentException for an unknown name; run catches it and returns 1.
    var net = network(name);
    session($"{net} ({AdNetwork_.map[net]}) as {kind}{(noFill ? ", no fill" : "")}", new[] { kind }, new[] { net }, (ads, analytics) => {
      say($"   {net} initialized: {ads.get.networkInitialized(net)}");
      // Offerwalls are not waited on as a fetch. When no fetch ends in time, the hint names the
      // family file that networkConfigFile computes.
      if (kind != "offerwall" && !waitForFetch(analytics, net))
        say($"   no fetch ended (see --logs); the network's keys go in Servers/configs/ad-networks/{Path.GetFileName(networkConfigFile(net))}");
      show(ads.get, kind);
    }, () => setNoFill(noFill));
  }

  /// <summary>
  /// Returns the process exit code: 1 for a bad --kind or an unknown network, otherwise 0.
  /// </summary>
  public static int run(string[] args) {
    AndroidScenario.startOnDevice();
    // Engine logs print only with --logs.
    EngineHost.printLogs = args.Contains("--logs");
    // The argument after the key, or null when the key is missing or is the last argument; so a
    // bare trailing "--kind" falls back to "interstitial".
    string opt(string key) {
      var i = Array.IndexOf(args, key);
      return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }
    var name = opt("--network");
    var kind = opt("--kind") ?? "interstitial";
    if (name != null) {
      // The kind is checked before any session starts.
      if (!kinds.Contains(kind)) { Console.WriteLine($"--kind is one of {string.Join(", ", kinds)}"); return 1; }
      // The skip switch is set once here for the whole run; the no-fill switch is set inside the
      // session's setup, after the device reset.
      setUserSkips(args.Contains("--skip"));
      try { runNetwork(name, kind, args.Contains("--no-fill")); }
      catch (ArgumentException e) { Console.WriteLine(e.Message); return 1; }
      return 0;
    }
    // Without --network every job runs, and --kind, --skip and --no-fill are ignored.
    AdsJobs.run();
    return 0;
  }
}

// Every ads job with TestAdNet, the fallback ads and, where a job needs them, the Kidoz and ironSource stand-ins.
public static class AdsJobs {
  /// <summary>
  /// Same timestamped format as AdsScenario.say.
  /// </summary>
  static void say(string msg) => Console.WriteLine($"[{Time.realtimeSinceStartup,6:0.00}s] {msg}");
  /// <summary>
  /// A waterfall of TestNetwork alone, shared by most jobs.
  /// </summary>
  static readonly AdNetwork[] test = { AdNetwork.TestNetwork };
  // ironSource gives ad signals on iOS.
  public static readonly Action onIPhone = () => Application.platform = RuntimePlatform.IPhonePlayer;
  /// <summary>
  /// Replaces the top-level "supersonic" object with an app key and the names of the rewarded and
  /// video units; job 8 passes it as the edit.
  /// </summary>
  public static readonly Act<JsonObject> supersonicKeys = cfg => cfg["supersonic"] = new JsonObject {
    ["app-key"] = "85460dcd", ["incentivized-name"] = "DefaultRewardedVideo", ["video-name"] = "Video"
  };

  // The last registration wins: earlier starts of the game registered theirs too.
  static Option<object> dconsole(string group, string name) {
    // The console is shown before its commands are searched.
    DConsole.instance.show();
    // The command's result is wrapped in Some, or None when the command has no run function.
    return DConsole.instance.commands.LastOrDefault(c => c.group == group && c.name == name).run?.Invoke().some() ?? Option<object>.None;
  }

  // The view on screen, not the prefab it was cloned from.
  public static Option<A> onScreen<A>() where A : Component =>
    UnityEngine.Object.FindObjectsOfType<A>().FirstOrDefault(v => v.name.EndsWith("(Clone)")).opt();

  // The player waits for the exit button, then presses it (or the download button).
  public static void pressFallback(bool download) {
    // The fallback view must already be on screen.
    var view = onScreen<FallbackInterstitialAdView>().get;
    // One frame first so the view can update before its exit button is polled.
    EngineHost.frame();
    AnalyticsScenario.waitFor(() => view.exitButton.gameObject.activeSelf);
    say($"   fallback interstitial on screen, press {(download ? "download" : "exit")}");
    (download ? view.downloadGameButton : view.exitButton).OnPointerClick(null);
    EngineHost.frames(120);
  }

  /// <summary>
  /// Only events reported after the call count, so two waits for Done in a row each need a new
  /// fetch to end; earlier fetches are ignored.
  /// </summary>
  static void waitFetch(AdsScenario.PrintingAnalytics analytics, AdFetchReportState state) {
    var before = analytics.events.Count;
    AnalyticsScenario.waitFor(() => analytics.events.Skip(before).OfType<AE_LORVARELAds_AdFetch>().Any(e => e.kind == state));
  }

  /// <summary>
  /// The edit gets the waterfall object itself, so its changes land in cfg.
  /// </summary>
  static void waterfall(JsonObject cfg, string key, Act<JsonObject> edit) => edit(cfg[key]["waterfall"].AsObject());

  /// <summary>
  /// The jobs run in order in one process; the debug-console force set and the no-fill switch are
  /// cleared right after the sessions that set them.
  /// </summary>
  public static void run() {
    var both = new[] { "interstitial", "rewarded" };
    // Prints the runtime type of the ads instance and whether TestNetwork initialized.
    AdsScenario.session("1. start: TestNetwork in the interstitial and rewarded waterfalls", both, test, (ads, _) =>
      say($"   {ads.get.GetType().Name}; TestNetwork initialized: {ads.get.networkInitialized(AdNetwork.TestNetwork)}"));
    // Prints the Option itself, showing whether ads started for a player who has bought something.
    AdsScenario.session("1. start after something was purchased", both, test, (ads, _) => say($"   ads: {ads}"),
      somethingEverPurchased: true);
    // No kinds, so all waterfalls are empty; setup forces TestNetwork to init anyway through
    // devForceInitAdNetworks.
    AdsScenario.session("1. start with empty waterfalls, TestNetwork forced by the debug console", new string[0], test, (ads, _) =>
      say($"   TestNetwork initialized: {ads.get.networkInitialized(AdNetwork.TestNetwork)}"),
      () => AdNetworkProvider.devForceInitAdNetworks.value = ImmutableHashSet.Create(AdNetwork.TestNetwork));
    // Cleared so later sessions don't inherit the forced network.
    AdNetworkProvider.devForceInitAdNetworks.value = ImmutableHashSet<AdNetwork>.Empty;
    // Setup runs after startOnDevice set isEditor to false, so the editor flag wins for this
    // start.
    AdsScenario.session("1. start in the editor", both, test, (ads, _) => say($"   {ads.get.GetType().Name}"),
      () => Application.isEditor = true);

    AdsScenario.session("2. waterfall: TestNetwork 2 times, ad-fetch-timeout 2 s, the fallback", new[] { "interstitial" }, test,
      (ads, analytics) => {
        // The first call comes before any fetch ends, and pressFallback then expects the fallback
        // interstitial on screen.
        say($"   showInterstitial before any fetch ended: {ads.get.showInterstitial("menu")}");
        pressFallback(false);
        // Done, show, Done, show, then a new Start: with "times" 2 the waterfall gives TestNetwork
        // two turns before fetching again.
        waitFetch(analytics, AdFetchReportState.Done);
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        waitFetch(analytics, AdFetchReportState.Done);
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        waitFetch(analytics, AdFetchReportState.Start);
      },
      edit: cfg => {
        // A cooldown of 0 lets the shows follow one another. "ad-fetch-timeout" is 2000 for the 2
        // s in the title, so the value is in milliseconds.
        cfg["interstitials"]["cooldown-between-interstitials"] = 0;
        waterfall(cfg, "interstitials", w => { w["ad-fetch-timeout"] = 2000; w["networks"][0]["times"] = 2; });
      }, withFallback: true);
    // Kidoz comes before TestNetwork; setup turns noFill on in every Fake class that has it.
    AdsScenario.session("2. waterfall: Kidoz with no fill, then TestNetwork", new[] { "interstitial" },
      new[] { AdNetwork.Kidoz, AdNetwork.TestNetwork }, (ads, analytics) => {
        waitFetch(analytics, AdFetchReportState.Done);
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
      }, () => AdsScenario.setNoFill(true));
    // Cleared so the jobs that follow fill again.
    AdsScenario.setNoFill(false);

    // Keeps the served cooldown, so the second show right after the first is refused and a show
    // after the wait can succeed.
    AdsScenario.session("3. interstitial: no ad, then cooldown-between-interstitials 30 s", new[] { "interstitial" }, test,
      (ads, analytics) => {
        say($"   showInterstitial with no ad: {ads.get.showInterstitial("menu")}");
        waitFetch(analytics, AdFetchReportState.Done);
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        waitFetch(analytics, AdFetchReportState.Done);
        say($"   showInterstitial at once again: {ads.get.showInterstitial("menu")}");
        // 30 * 60 frames, 30 seconds at 60 frames a second.
        EngineHost.frames(30 * 60);
        say($"   showInterstitial 30 s later: {ads.get.showInterstitial("menu")}");
      });

    AdsScenario.session("4. rewarded video", new[] { "rewarded" }, test, (ads, analytics) => {
      // Reports the button render with the current availability, as a game does when it draws its
      // reward button.
      void button() => analytics.report(new AE_LORVARELAds_IncentivizedButtonRender(ads.get.rewardedAdAvailable.value, "shop"));
      button();
      // Two shows: the first answered as watched, the second as not.
      foreach (var watched in new[] { true, false }) {
        // Waits for availability again before each show, since the previous show uses up the
        // loaded video.
        AnalyticsScenario.waitFor(() => ads.get.rewardedAdAvailable.value);
        button();
        com.beltelor.LORVARELLib.devel_utils.DevelQuestion.answer = watched.some();
        var r = ads.get.showRewarded("shop");
        say($"   showRewarded: {r.map(_ => _.network)}, videoWatched: {r.map(_ => _.videoWatched.value.get)}");
        say($"   rewardedAdAvailable: {ads.get.rewardedAdAvailable.value}");
      }
    });

    // No networks at all, so only the fallback banner can show.
    AdsScenario.session("5. banner: no network fills, the fallback banner", new[] { "banner" }, new AdNetwork[0], (ads, _) => {
      say($"   bannerLoaded: {ads.get.bannerLoaded}, showBanner: {ads.get.showBanner("level")}, bannerShowing: {ads.get.bannerShowing.value}");
      EngineHost.frames(60);
      var view = onScreen<FallbackBannerAdView>().get;
      for (var i = 0; i < 3; i++) {
        say($"   fallback banner on screen: {view.canvas.gameObject.activeInHierarchy}, image: {view.image.texture?.name}");
        // Waits the view's banner period in frames plus 60 more, so each print sees the next
        // image: a period of 5 s gives 5 * 60 + 60 = 360 frames, and the cast drops any fraction.
        EngineHost.frames((int) (view.showNextBannerAfterXSec * 60) + 60);
      }
      view.downloadGameButton.OnPointerClick(null);
      say($"   download opens {EngineHost.openedUrls.LastOrDefault()}");
      ads.get.hideBanner();
      say($"   hideBanner: bannerShowing: {ads.get.bannerShowing.value}, on screen: {view.canvas.gameObject.activeInHierarchy}");
    }, withFallback: true);

    // The edit appends a supersonic entry with weight 0 after Kidoz's weight 1 entry.
    AdsScenario.session("6. offerwall: Kidoz weight 1, ironSource weight 0", new[] { "offerwall" }, new[] { AdNetwork.Kidoz }, (ads, _) =>
      AdsScenario.show(ads.get, "offerwall"),
      edit: cfg => cfg["offerwalls"].AsArray().Add(new JsonObject { ["name"] = "supersonic", ["weight"] = 0 }));

    // Three fallback interstitials in a row with no networks; only the second (i == 1) is closed
    // through download.
    AdsScenario.session("7. fallback interstitials: round-robin, download, exit", new[] { "interstitial" }, new AdNetwork[0], (ads, _) => {
      for (var i = 0; i < 3; i++) {
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        pressFallback(i == 1);
      }
      say($"   download opened {EngineHost.openedUrls.LastOrDefault()}");
    }, edit: cfg => cfg["interstitials"]["cooldown-between-interstitials"] = 0, withFallback: true);
    // Setup sets the app identifier before boot, so the fallback list is built for that game.
    AdsScenario.session("7. fallback interstitials when the game is Pelvirix itself", new[] { "interstitial" }, new AdNetwork[0], (ads, _) => {
      for (var i = 0; i < 2; i++) {
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        pressFallback(false);
      }
    }, () => Application.identifier = "com.beltelor.pelvirix",
      cfg => cfg["interstitials"]["cooldown-between-interstitials"] = 0, withFallback: true);

    // Setup sets the platform to iPhone and the edit adds supersonic's keys.
    AdsScenario.session("8. ad signals: ironSource on an iPhone, then the debug toggles", new[] { "interstitial" },
      new[] { AdNetwork.Supersonic }, (ads, analytics) => {
        // Prints the game volume, whether the blocking UI is up and with or without a spinner, and
        // the clock that pauses while an ad shows.
        void state(string when) => say($"   {when}: volume {AudioListener.volume:0.00}, " +
          $"BlockUI {onScreen<ObroViaBlockUI>().map(b => b.spinner.gameObject.activeSelf ? "with spinner" : "without spinner").getOrElse("off")}, " +
          $"ad clock {RealTimeButPauseWhenAdIsShowing.instance.now:0.00}s");
        // Both subscriptions are tied to the ads' tracker, so each signal change prints as it
        // comes.
        ads.get.signals.disableGameSound.subscribe(ads.get.tracker, v => say($"   signal disableGameSound={v}"));
        ads.get.signals.pauseTimer.subscribe(ads.get.tracker, v => say($"   signal pauseTimer={v}"));
        waitFetch(analytics, AdFetchReportState.Done);
        state("before");
        say($"   showInterstitial: {ads.get.showInterstitial("menu")}");
        // Two frames into the show, so the signals have taken effect.
        EngineHost.frames(2);
        state("while the ad shows");
        EngineHost.frames(30);
        state("after it closed");
        // The debug commands are called by their full display names, each of which includes the
        // value it sets.
        dconsole("ObroVia", "game sound=False");
        dconsole("ObroVia", $"disable ui input={AdNetworkSignals.DisableUIInput.WithSpinner}");
        EngineHost.frames(30);
        state("debug toggles: sound off, ui input blocked with spinner");
        dconsole("ObroVia", "game sound=True");
        dconsole("ObroVia", $"disable ui input={AdNetworkSignals.DisableUIInput.False}");
        EngineHost.frames(30);
        state("debug toggles back");
      }, onIPhone, supersonicKeys);

    AdsScenario.session("9. the debug console", new[] { "interstitial" }, test, (ads, _) => {
      // Distinct because every earlier start of the game registered the same commands again.
      say($"   AdNet Factory commands: {string.Join(", ", DConsole.instance.commands.Where(c => c.group == "AdNet Factory" && c.name.StartsWith("Test")).Select(c => c.name).Distinct())}");
      say($"   TestNetwork initialized?: {dconsole("AdNet Factory", "TestNetwork initialized?")}");
      say($"   TestNetwork init: {dconsole("AdNet Factory", "TestNetwork init")}");
      say($"   Display fallback interstitial: {dconsole("FallbackAdView", "Display fallback interstitial")}");
      pressFallback(false);
      // Called inside the body to show that later calls are refused; session's own suicide call
      // follows.
      ads.get.suicide();
      say($"   suicide(): suicided {ads.get.suicided}, showInterstitial {ads.get.showInterstitial("menu")}, " +
        $"showRewarded {ads.get.showRewarded("shop")}");
    }, withFallback: true);
  }
}
