using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.FallbackAds.controllers;
using com.beltelor.ObroVia.Init;
using Servers;
using UnityEngine;

// The game starts as in `game`, then shows ads as a game would. With `--network <name> --kind <kind> [--no-fill] [--skip]` the
// config server serves an obrovia config whose <kind> waterfall (or offerwall list) holds only that network, merged
// with Servers/configs/ad-networks/<config name>.json (the network's own keys) when that file exists.
public static class AdsScenario {
  public static readonly string[] kinds = { "interstitial", "rewarded", "banner", "offerwall" };

  static void say(string msg) => Console.WriteLine($"[{Time.realtimeSinceStartup,6:0.00}s] {msg}");

  // Prints every event the SDK reports, then passes it on.
  public class PrintingAnalytics : LORVARELAnalytics {
    readonly LORVARELAnalytics analytics;
    public readonly List<IAnalyticsEvent> events = new();
    public bool print = true;
    public PrintingAnalytics(LORVARELAnalytics analytics) { this.analytics = analytics; }

    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      events.Add(data);
      if (print) say($"   event {describe(data)}");
      return analytics.report(data);
    }
  }

  // An event's fields, and the fields of values that have no text of their own.
  public static string describe(object evt) =>
    evt.GetType().Name + "(" + string.Join(", ", evt.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
      .Select(f => $"{f.Name}={value(f.GetValue(evt))}")) + ")";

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

  // A copy of the served configs where the kind's waterfall has only these networks.
  public static string writeConfigs(string kind, params AdNetwork[] networks) {
    var folder = Path.Combine(Path.GetTempPath(), "obrovia-ads-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(folder);
    foreach (var file in Directory.GetFiles(GameScenario.configsFolder)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
    var cfg = JsonNode.Parse(File.ReadAllText(Path.Combine(GameScenario.configsFolder, "obrovia.json"))).AsObject();
    JsonArray entries(Fn<string, JsonObject> entry) => new(networks.Select(n => (JsonNode) entry(AdNetwork_.map[n])).ToArray());
    var key = kind == "interstitial" ? "interstitials" : kind == "banner" ? "banners" : kind;
    foreach (var other in new[] { "interstitials", "banners", "rewarded" })
      cfg[other]["waterfall"]["networks"] = other == key ? entries(n => new JsonObject { ["ad-net"] = n, ["times"] = 1 }) : new JsonArray();
    if (kind == "offerwall") cfg["offerwalls"] = entries(n => new JsonObject { ["name"] = n, ["weight"] = 1 });
    foreach (var n in networks) {
      var own = Path.Combine(GameScenario.configsFolder, "ad-networks", AdNetwork_.map[n] + ".json");
      if (File.Exists(own))
        foreach (var kv in JsonNode.Parse(File.ReadAllText(own)).AsObject().ToList()) cfg[kv.Key] = kv.Value.DeepClone();
    }
    File.WriteAllText(Path.Combine(folder, "obrovia.json"), cfg.ToJsonString());
    return folder;
  }

  // Every ad SDK stand-in's `noFill` switch (the XxxFake classes).
  public static void setNoFill(bool noFill) {
    foreach (var type in typeof(ConfigServer).Assembly.GetTypes().Where(t => t.Name.EndsWith("Fake")))
      foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.Name == "noFill"))
        field.SetValue(null, noFill);
  }

  // Every ad SDK stand-in's `userSkips` switch: rewarded videos are closed before their end.
  public static void setUserSkips(bool skips) {
    foreach (var type in typeof(ConfigServer).Assembly.GetTypes().Where(t => t.Name.EndsWith("Fake")))
      type.GetField("userSkips", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, skips);
  }

  public static FallbackAdsCfg fallbackAds(LORVARELAnalytics analytics) {
    var interstitial = FallbackInterstitialAdsController.createFromResources(TimingNoOp.instance, analytics);
    var banner = FallbackBannerAdsController.createFromResources(TimingNoOp.instance);
    return new FallbackAdsCfg(() => interstitial.map(c => c.interstitialFn), () => banner.map(c => c.bannerShowHideFn));
  }

  // The game's start up to initLORVARELAds(...).tryInit(), against the config server.
  public static Option<LORVARELAds> boot(ConfigServer server, LORVARELAnalytics analytics, FallbackAdsCfg fallback) {
    var log = Log.d;
    var stage1 = ObroViaLoader.startFetchConfigs(
      Duration.fromSeconds(10), new GeocodeResult("lt").some(), Option<Age>.None, GameScenario.immediateConfigs(server),
      GameScenario.urls(server, "obrovia.json").some(), GameScenario.urls(server, "tlpxpromo.json").some(), analytics, log
    );
    GameScenario.runCoroutine(stage1.waitForImmediateCfgEnumerator(
      TimeContext.DEFAULT.passedSinceStartup, cached => Duration.fromSeconds(10), log
    ));
    var stage2 = stage1.parseConfigs(
      Config.configParser.map(c => c.getBool("music")), false, Config.configParser.map(c => c.getInt("lives")), 3,
      GeneratedBuildInfo.bundleIdentifier, analytics, log, fallback
    );
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted);
    var obrovia = new ObroVia(true, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance);
    return stage2.initLORVARELAds(
      obrovia, TimingNoOp.instance, Option<LORVARELAds>.None, new AdTargetingData(Option<Gender>.None, Option<Age>.None),
      log, analytics, () => false
    ).tryInit();
  }

  public static PrintingAnalytics analytics(CrunchyCollector collector) => new PrintingAnalytics(new LORVARELAnalyticsStack(
    new LORVARELAnalyticsDependencies(new RecordingGAClient(), new RecordingFirebase(), new RecordingFlurry(),
      AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance),
    Log.d, Option<Duration>.None
  ));

  // Waits until the network's fetch for the ad type ends (Done, NoFill, Fail or Delayed).
  static bool waitForFetch(PrintingAnalytics analytics, AdNetwork network) =>
    AnalyticsScenario.waitFor(() => analytics.events.OfType<AE_LORVARELAds_AdFetch>().Any(e =>
      e.network == network && e.kind != com.beltelor.ObroVia.AdNetworks.waterfall_controller.AdFetchReportState.Start
    ));

  public static void show(LORVARELAds ads, string kind) {
    switch (kind) {
      case "interstitial":
        say($"   showInterstitial: {ads.showInterstitial("main-menu")}");
        break;
      case "rewarded":
        say($"   rewardedAdAvailable: {ads.rewardedAdAvailable.value}");
        com.beltelor.LORVARELLib.devel_utils.DevelQuestion.answer = true.some();
        var rewarded = ads.showRewarded("shop");
        say($"   showRewarded: {rewarded.map(r => r.network)}");
        foreach (var r in rewarded) {
          AnalyticsScenario.waitFor(() => r.videoWatched.isCompleted);
          say($"   videoWatched: {r.videoWatched.value}");
        }
        break;
      case "banner":
        say($"   bannerLoaded: {ads.bannerLoaded}");
        say($"   showBanner: {ads.showBanner("level")}, bannerShowing: {ads.bannerShowing.value}");
        EngineHost.frames(60);
        ads.hideBanner();
        say($"   hideBanner: bannerShowing: {ads.bannerShowing.value}");
        break;
      case "offerwall":
        foreach (var offerwall in ads.offerwall) {
          var o = offerwall.strict;
          say($"   offerwall of {o.network}: {o}");
          o.fns.voidFold(
            game => { say($"   isReady: {game.isReady.value}"); game.show(); say("   shown"); },
            sdk => { sdk.enable(); say("   enabled"); sdk.disable(); say("   disabled"); }
          );
        }
        if (ads.offerwall.isNone) say("   no offerwall");
        break;
    }
    EngineHost.frames(120);
  }

  // One network in one kind's waterfall.
  static void runNetwork(string name, string kind, bool noFill) {
    var net = network(name);
    say($"== {net} ({AdNetwork_.map[net]}) as {kind}{(noFill ? ", no fill" : "")}");
    setNoFill(noFill);
    var folder = writeConfigs(kind, net);
    using var server = new ConfigServer(folder);
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    var analytics = AdsScenario.analytics(collector);
    var ads = boot(server, analytics, FallbackAdsCfg.empty).get;
    say($"   {net} initialized: {ads.networkInitialized(net)}");
    if (kind != "offerwall") say($"   fetch ended: {waitForFetch(analytics, net)}");
    show(ads, kind);
    ads.suicide();
    Directory.Delete(folder, true);
  }

  public static int run(string[] args) {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = args.Contains("--logs");
    string opt(string key) {
      var i = Array.IndexOf(args, key);
      return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }
    var name = opt("--network");
    var kind = opt("--kind") ?? "interstitial";
    if (name != null) {
      if (!kinds.Contains(kind)) { Console.WriteLine($"--kind is one of {string.Join(", ", kinds)}"); return 1; }
      setUserSkips(args.Contains("--skip"));
      runNetwork(name, kind, args.Contains("--no-fill"));
      return 0;
    }
    foreach (var k in kinds.Take(3)) runNetwork("TestNetwork", k, false);
    return 0;
  }
}
