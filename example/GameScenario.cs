/*
 * Runs one game start from beginning to end on the local config server, printing each step with
 * the real time since startup. The steps are the analytics stack, gameStart, startFetchConfigs,
 * the wait for the immediate configs, parseConfigs, new ObroVia, then ads with an interstitial and
 * a rewarded video. Each stage is called on the result of the one before: parseConfigs on stage1,
 * and initLORVARELAds on stage2 together with the ObroVia instance. ConfigScenario reuses
 * configsFolder, immediateConfigs, urls and runCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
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
using com.beltelor.ObroVia.Init;
using Servers;
using UnityEngine;

// The start of a game on an Android player build, as the SDK's types order it, then an interstitial and a rewarded video.
public static class GameScenario {
  /// <summary>
  /// The config files are served from a folder beside the build output.
  /// </summary>
  public static string configsFolder => Path.Combine(AppContext.BaseDirectory, "Servers", "configs");

  static void say(string msg) => Console.WriteLine($"[{Time.realtimeSinceStartup,6:0.00}s] {msg}");

  /// <summary>
  /// Two immediate configs, gameCommon and game, both at version 1 and sub-version 1.
  /// </summary>
  public static ImmediateConfigsData<ImmediateConfigData> immediateConfigs(ConfigServer server) =>
    new ImmediateConfigsData<ImmediateConfigData>(
      new ImmediateConfigData("gameCommon", urls(server, "game-common.json"), new CfgVer("1"), new CfgSubVer(1)).some(),
      new ImmediateConfigData("game", urls(server, "game.json"), new CfgVer("1"), new CfgSubVer(1)).some()
    );

  /// <summary>
  /// A single URL per config, with response headers checked.
  /// </summary>
  public static LORVARELConfigFetcherUrls urls(ConfigServer server, string file) =>
    new LORVARELConfigFetcherUrls(ImmutableArray.Create(new Url(server.url + file)), true);

  // Runs the coroutine on the frames while real time passes, until it ends (10 seconds at most).
  public static void runCoroutine(IEnumerator enumerator) {
    var done = false;
    // The wrapper yields the given enumerator as a nested coroutine, so done is set only once that
    // enumerator has ended.
    IEnumerator wrapped() {
      yield return enumerator;
      done = true;
    }
    ASync.StartCoroutine(wrapped());
    AnalyticsScenario.waitFor(() => done);
  }

  public static void run() {
    AndroidScenario.startOnDevice();
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    using var server = new ConfigServer(configsFolder);
    var log = Log.d;

    say("1. the analytics stack");
    var analytics = new LORVARELAnalyticsStack(
      new LORVARELAnalyticsDependencies(new RecordingGAClient(), new RecordingFirebase(), new RecordingFlurry(),
        AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance),
      log, Option<Duration>.None
    );

    say("2. ObroVia.gameStart");
    var started = ObroVia.gameStart(analytics, Option<com.beltelor.ObroVia.Android.AndroidPermissionAskerExplanations>.None);
    say($"   started: {started.isCompleted}");

    say($"3. startFetchConfigs from {server.url}");
    var stage1 = ObroViaLoader.startFetchConfigs(
      Duration.fromSeconds(10), new GeocodeResult("lt").some(), Option<Age>.None, immediateConfigs(server),
      urls(server, "obrovia.json").some(), urls(server, "tlpxpromo.json").some(), analytics, log
    );

    say("4. waitForImmediateCfgEnumerator");
    runCoroutine(stage1.waitForImmediateCfgEnumerator(
      TimeContext.DEFAULT.passedSinceStartup, cached => cached ? Duration.fromSeconds(3) : Duration.fromSeconds(10), log
    ));
    foreach (var cfg in stage1.immediateCfgsData) say($"   {cfg.name}: {cfg.future.value}");

    say("5. parseConfigs");
    var stage2 = stage1.parseConfigs(
      Config.configParser.map(c => c.getBool("music")), false,
      Config.configParser.map(c => c.getInt("lives")), 3,
      GeneratedBuildInfo.bundleIdentifier, analytics, log, FallbackAdsCfg.empty
    );
    say($"   gameCommon music={stage2.immediateConfigs.gameCommon}, game lives={stage2.immediateConfigs.game}, " +
      $"ip geocoding {stage2.ipGeocoding}");

    say("6. new ObroVia");
    // Waits until the obrovia config has been fetched, so the tryInit below has a config to apply.
    AnalyticsScenario.waitFor(() => stage1.obroViaConfigJsonF.isCompleted);
    var obrovia = new ObroVia(true, stage2.lorvarelCfgSubsystem.future, analytics, LORVARELAnalyticsSettings.instance);
    say($"   obrovia config: {stage2.lorvarelCfgSubsystem.tryInit().isSome}");

    say("7. initLORVARELAds(...).tryInit()");
    var adsSubsystem = stage2.initLORVARELAds(
      obrovia, TimingNoOp.instance, Option<LORVARELAds>.None,
      new AdTargetingData(Option<Gender>.None, Option<Age>.None), log, analytics, () => false
    );
    var ads = adsSubsystem.tryInit().get;
    say($"   TestNetwork initialized: {ads.networkInitialized(AdNetwork.TestNetwork)}");

    say("   waiting for the waterfall to fetch ads");
    // Waits until a rewarded ad is available, then runs 400 frames of 1/60 s, about 6.7 s of
    // engine time, before showing ads.
    AnalyticsScenario.waitFor(() => ads.rewardedAdAvailable.value);
    EngineHost.frames(400, 1 / 60f);

    var interstitial = ads.showInterstitial("main-menu");
    say($"   interstitial shown by: {interstitial}");
    // Presets a true answer, used when showRewarded puts a devel question to the user.
    com.beltelor.LORVARELLib.devel_utils.DevelQuestion.answer = true.some();
    var rewarded = ads.showRewarded("shop");
    say($"   rewarded video by: {rewarded.map(r => r.network)}");
    // rewarded is an Option, so this body runs only if a network showed the video.
    foreach (var r in rewarded) {
      AnalyticsScenario.waitFor(() => r.videoWatched.isCompleted);
      say($"   rewarded video watched: {r.videoWatched.value}");
    }
    // Waits for more than ten Crunchy events before listing their types.
    AnalyticsScenario.waitFor(() => collector.events.Count > 10);
    say($"   Crunchy received: {string.Join(", ", System.Linq.Enumerable.Select(collector.events, e => e.type))}");
  }
}
