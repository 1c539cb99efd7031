/*
 * Tests of the SDK's start-up path and its config parsing, run against a local config server and
 * recording analytics clients. The main test follows the loader's stages in order: fetch configs,
 * wait for the immediate config, parse it, build the ad subsystem, then show an interstitial. A
 * second test checks which error kind and path each parser reports. The third checks that a cached
 * config keeps its URL across serialization, even when a tag value is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.ObroVia.Init;
using Servers;
using UnityEngine;
using Xunit;

public class SdkCoreTests {
  /// <summary>
  /// xUnit makes a new instance for every test, so this reset runs before each one, and no test
  /// sees console entries or device state from an earlier one.
  /// </summary>
  public SdkCoreTests() {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
  }

  /// <summary>
  /// Unwraps the Right of parseJson, so use it only for JSON the test knows is valid; invalid JSON
  /// is checked through parseJson itself.
  /// </summary>
  static IConfig parse(string json) => Config.parseJson(json).rightValue.get;

  [Fact]
  public void theStartSequenceFetchesParsesAndShowsAds() {
    // The using declarations dispose the collector and the config server when the test returns.
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    using var server = new ConfigServer(GameScenario.configsFolder);
    var analytics = new LORVARELAnalyticsStack(
      new LORVARELAnalyticsDependencies(new RecordingGAClient(), new RecordingFirebase(), new RecordingFlurry(),
        AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance), Log.d, Option<Duration>.None
    );
    // Starts the SDK with the analytics stack and no permission explanations, before the loader is
    // asked for any config.
    ObroVia.gameStart(analytics, Option<com.beltelor.ObroVia.Android.AndroidPermissionAskerExplanations>.None);
    // The loader waits 10 seconds and sends the geocode "lt"; the assertion below finds it on the
    // server as the device-country query value.
    var stage1 = ObroViaLoader.startFetchConfigs(
      Duration.fromSeconds(10), new GeocodeResult("lt").some(), Option<Age>.None, GameScenario.immediateConfigs(server),
      GameScenario.urls(server, "obrovia.json").some(), GameScenario.urls(server, "tlpxpromo.json").some(), analytics, Log.d
    );
    // Drives the wait as a coroutine until the immediate config is there; the wait is 10 seconds
    // whether or not a cached config exists.
    GameScenario.runCoroutine(stage1.waitForImmediateCfgEnumerator(
      TimeContext.DEFAULT.passedSinceStartup, cached => Duration.fromSeconds(10), Log.d
    ));
    // Each setting gets a parser and a default: music is read as a bool with default false, lives
    // as an int with default 3.
    var stage2 = stage1.parseConfigs(
      Config.configParser.map(c => c.getBool("music")), false, Config.configParser.map(c => c.getInt("lives")), 3,
      GeneratedBuildInfo.bundleIdentifier, analytics, Log.d, FallbackAdsCfg.empty
    );
    Assert.Equal(5, stage2.immediateConfigs.game);
    Assert.Contains(server.requests, r => r.query.TryGetValue("device-country", out var c) && c == "lt");
    // The ObroVia config future must be complete before its subsystem future is handed to the
    // ObroVia instance.
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted);
    var obrovia = new ObroVia(true, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance);
    // No earlier ads instance and no gender or age are given; tryInit().get unwraps the result of
    // the initialisation.
    var ads = stage2.initLORVARELAds(
      obrovia, TimingNoOp.instance, Option<LORVARELAds>.None, new AdTargetingData(Option<Gender>.None, Option<Age>.None),
      Log.d, analytics, () => false
    ).tryInit().get;
    Assert.True(AnalyticsScenario.waitFor(() => ads.rewardedAdAvailable.value));
    // 400 frames of 1/60 s advance the engine by about 6.7 seconds before the "menu" interstitial
    // is requested.
    EngineHost.frames(400, 1 / 60f);
    Assert.Equal(AdNetwork.TestNetwork, ads.showInterstitial("menu").get);
  }

  [Fact]
  public void configParsersReportWhatIsWrongAndWhere() {
    Assert.True(Config.parseJson("{ not json").isLeft);
    var cfg = parse("{\"a\": {\"n\": 1, \"s\": \"x\", \"list\": [1, \"two\"]}, \"nil\": null}");
    var sub = cfg.getSubConfig("a");
    Assert.Equal(1, sub.getInt("n"));
    // Asking for a key that isn't in the sub-config gives KEY_NOT_FOUND.
    Assert.Equal(ConfigLookupError.Kind.KEY_NOT_FOUND, sub.eitherAs(Config.configParser.flatMapTry((p, c) => c.getString("missing"))).leftValue.get.kind);
    // "s" holds the string "x", so reading it as an int gives WRONG_TYPE rather than a missing
    // key.
    Assert.Equal(ConfigLookupError.Kind.WRONG_TYPE, sub.eitherAs(Config.configPathedParser("s", Config.intParser)).leftValue.get.kind);
    // A JSON null read through the opt parser gives None instead of an error.
    Assert.True(cfg.get("nil", Config.opt(Config.stringParser)).isNone);
    // The list [1, "two"] fails at index 1, and that index appears in the error path as "list[1]".
    var listError = sub.eitherAs(Config.configPathedParser("list", Config.immutableListParser(Config.intParser))).leftValue.get;
    Assert.Contains("list[1]", listError.path.ToString());
    // An exception thrown inside flatMapTry is caught and reported as an EXCEPTION kind, not
    // rethrown.
    Assert.Equal(ConfigLookupError.Kind.EXCEPTION,
      cfg.eitherAs(Config.configParser.flatMapTry<IConfig, int>((p, c) => throw new InvalidOperationException())).leftValue.get.kind);
    var json = File.ReadAllText(Path.Combine(GameScenario.configsFolder, "obrovia.json"));
    var config = new LORVARELConfig(parse(json), Option<GeocodeResult>.None, FallbackAdsCfg.empty, TimingNoOp.instance);
    // Reading admob from the bundled config throws a ConfigLookupException from the property
    // itself rather than returning a Left.
    Assert.Throws<ConfigLookupException>(() => config.admob);
    // Inserts a "loopme1" object just before the "sub-version" key, which gives the config one
    // tier; its interstitial key "i" is read back as loopmes._1.
    var oneTier = json.Replace("\"sub-version\"", "\"loopme1\": {\"banner-app-key\": \"b\", \"interstitial-app-key\": \"i\", \"rewarded-app-key\": \"r\"}, \"sub-version\"");
    Assert.Equal("i", new LORVARELConfig(parse(oneTier), Option<GeocodeResult>.None, FallbackAdsCfg.empty, TimingNoOp.instance).loopmes._1.interstitialAppKey);
    // Renaming the "interstitials" key makes the LORVARELConfig constructor fail, and flatMapTry
    // turns that failure into a Left.
    var broken = json.Replace("\"interstitials\"", "\"interstitialz\"");
    Assert.True(parse(broken).eitherAs(Config.configParser.flatMapTry((p, c) =>
      new LORVARELConfig(c, Option<GeocodeResult>.None, FallbackAdsCfg.empty, TimingNoOp.instance))).isLeft);
  }

  // Off Android and the editor the app version tag is null: the fetched config is cached with it all the same.
  [Fact]
  public void aConfigFetchedWithoutAnAppVersionIsCached() {
    // The null "app-ver" value is the case under test; "build" gives the URL a second, non-null
    // tag.
    var url = new ConfigFetcher.UrlWithContext(new Uri("http://127.0.0.1/obrovia.json"),
      ImmutableArray.Create(F.t("app-ver", (string) null), F.t("build", "debug")), ImmutableArray<Tpl<string, string>>.Empty);
    var cached = ConfigJsonWithURL.serializedRW.serialize(new ConfigJsonWithURL("{}", url));
    // Deserialising from offset 0 must give back both the JSON text and the URL, null tag
    // included.
    var read = ConfigJsonWithURL.serializedRW.deserialize(cached, 0).get.value;
    Assert.Equal(("{}", url), (read.json, read.url));
  }
}
