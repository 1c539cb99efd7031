/*
 * Exercises each Java-bridged ad network through the full ad stack: a session is started with one
 * network alone in one ad kind's waterfall, the first fetch is awaited, and the check then
 * inspects fetch reports, display events and the fake bridge objects. Fetch reports for a network
 * come in order, with Start at index 0 and the outcome at index 1, which fills and noFill both
 * rely on. Fakes.ads and Fakes.calls record what the bridges received, and static JavaAdsFake
 * flags switch the fakes between fill, no fill, skipped and failed shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Ads;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.ObroVia;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using UnityEngine;
using Xunit;

// The ad networks behind the maker's Java bridges, each alone in a waterfall of the served config, over stubs/Android/Ads.
public class JavaAdNetworksTests {
  public JavaAdNetworksTests() {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
    // These flags are static, so they are cleared for each test to start on the fill path.
    JavaAdsFake.noFill = JavaAdsFake.userSkips = JavaAdsFake.showFails = false;
  }

  // Starts the game with only this network in the kind's waterfall, waits for its first fetch to end, then runs `check`.
  static void withAds(string name, string kind, Act<LORVARELAds, AdsScenario.PrintingAnalytics, AdNetwork> check) {
    var net = AdsScenario.network(name);
    AdsScenario.session($"{net} as {kind}", new[] { kind }, new[] { net }, (ads, analytics) => {
      // The wait ends at the first report past Start, whether it is Done, NoFill or Fail.
      Assert.True(AnalyticsScenario.waitFor(() => fetches(analytics, net).Any(k => k != AdFetchReportState.Start)));
      check(ads.get, analytics, net);
    });
  }

  /// <summary>
  /// The report kinds for one network, in the order they were recorded.
  /// </summary>
  static AdFetchReportState[] fetches(AdsScenario.PrintingAnalytics analytics, AdNetwork net) =>
    analytics.events.OfType<AE_LORVARELAds_AdFetch>().Where(e => e.network == net).Select(e => e.kind).ToArray();

  static bool watched(LORVARELAds ads, AdNetwork net) {
    com.beltelor.LORVARELLib.devel_utils.DevelQuestion.answer = true.some();
    // Rewarded showing must pick the given network; the method then waits for videoWatched to
    // complete and returns its value, which is false for a skip or a failed show.
    var result = ads.showRewarded("shop").get;
    Assert.Equal(net, result.network);
    Assert.True(AnalyticsScenario.waitFor(() => result.videoWatched.isCompleted));
    return result.videoWatched.value.get;
  }

  // The fill path for each kind: the bridge got the config's value for the first kind (OGury and the AppLovin banner have none; YouAPPi starts
  // once a process), the fetch ended Done and the ad showed.
  static void fills(string name, object configValue, params string[] kinds) {
    foreach (var kind in kinds) withAds(name, kind, (ads, analytics, net) => {
      // The config value is checked only for the first kind and may sit in the arguments of any
      // made ad or any recorded call; a null value skips the check.
      if (configValue != null && kind == kinds[0]) Assert.Contains(configValue, Fakes.ads.SelectMany(a => a.args).Concat(Fakes.calls.SelectMany(c => c.args)));
      Assert.Equal(AdFetchReportState.Done, fetches(analytics, net)[1]);
      if (kind == "interstitial") {
        Assert.Equal(net, ads.showInterstitial("menu").get);
        // A few frames let the display events arrive before they are compared.
        EngineHost.frames(5);
        // Amazon and Aerserv tell no interstitial events; a YouAPPi video tells its start, and its end only when skipped.
        var told = name == "amazon" || name.StartsWith("aerserv") ? new AdEvent[0]
          : name == "youappi-video" ? new[] { AdEvent.Shown } : new[] { AdEvent.Shown, AdEvent.Closed };
        Assert.Equal(told, analytics.events.OfType<AE_LORVARELAds_InterstitialDisplayed>().Where(e => e.network == net).Select(e => e.evt));
      }
      else if (kind == "rewarded") Assert.True(watched(ads, net));
      else {
        Assert.Equal(net, ads.showBanner("level").get);
        Assert.Equal(net, ads.bannerShowing.value.get);
        ads.hideBanner();
        Assert.True(ads.bannerShowing.value.isNone);
      }
    });
  }

  /// <summary>
  /// Each fact gives the network name, the config value its bridge should receive (null for none)
  /// and the ad kinds to run, one session per kind.
  /// </summary>
  [Fact] public void inMobi() => fills("inmobi", 1471000002L, "interstitial", "rewarded", "banner");
  [Fact] public void inneractive() => fills("inneractive", "ObroVia_Interstitial_Android", "interstitial", "banner");
  [Fact] public void mobFox() => fills("mobfox", "obrovia-mobfox-hash", "banner", "interstitial");
  [Fact] public void loopMe() => fills("loopme", "loopme1-interstitial", "interstitial", "rewarded", "banner");
  [Fact] public void loopMeTier() => fills("loopme6", "loopme6-interstitial", "interstitial");
  [Fact] public void aerserv() => fills("aerserv", "aerserv1-interstitial", "interstitial", "rewarded", "banner");
  [Fact] public void aerservTier() => fills("aerserv3", "aerserv3-rewarded", "rewarded");
  [Fact] public void amazon() => fills("amazon", "obrovia-amazon-key", "interstitial", "banner");
  [Fact] public void revMob() => fills("revmob", "obrovia-revmob-app", "interstitial", "rewarded", "banner");
  [Fact] public void appNext() => fills("appnext", "appnext-interstitial", "interstitial", "rewarded", "banner");
  [Fact] public void oGury() => fills("ogury", null, "interstitial");
  [Fact] public void inLocoMedia() => fills("inlocomedia", "obrovia-inlocomedia-app", "interstitial", "banner");
  [Fact] public void youAPPi() => fills("youappi", null, "interstitial", "rewarded");
  [Fact] public void youAPPiVideo() => fills("youappi-video", null, "interstitial");
  [Fact] public void mobvista() => fills("mobvista", "mobvista-interstitial", "interstitial", "rewarded");
  [Fact] public void mobvistaVideo() => fills("mobvista-video", "mobvista-interstitial-video", "interstitial");
  [Fact] public void smaato() => fills("smaato", 130000002, "interstitial", "banner");
  [Fact] public void smaatoVideo() => fills("smaato-video", 130000003, "interstitial");
  [Fact] public void appLovinBanner() => fills("applovin", null, "banner");

  // Adapters that tell a no fill from a failure by the bridge's code; the waterfall goes on to nothing.
  [Theory]
  [InlineData("inmobi", "interstitial", AdFetchReportState.NoFill)]
  [InlineData("inneractive", "banner", AdFetchReportState.NoFill)]
  [InlineData("mobfox", "interstitial", AdFetchReportState.Fail)]
  [InlineData("youappi", "rewarded", AdFetchReportState.NoFill)]
  [InlineData("appnext", "interstitial", AdFetchReportState.NoFill)]
  public void noFill(string name, string kind, AdFetchReportState expected) {
    // With noFill set, each adapter reports its expected outcome, and showing the kind finds no ad
    // to show.
    JavaAdsFake.noFill = true;
    withAds(name, kind, (ads, analytics, net) => {
      Assert.Equal(expected, fetches(analytics, net)[1]);
      Assert.True(kind == "rewarded" ? ads.showRewarded("shop").isNone : ads.showInterstitial("menu").isNone);
    });
  }

  // A skipped rewarded video completes unwatched, whichever callback the bridge ends it with; so does one the SDK fails to show.
  [Theory]
  [InlineData("inmobi")] [InlineData("loopme")] [InlineData("aerserv")] [InlineData("revmob")]
  [InlineData("appnext")] [InlineData("youappi")] [InlineData("mobvista")]
  [InlineData("inmobi", true)] [InlineData("youappi", true)]
  public void skippedOrUnshown(string name, bool showFails = false) {
    // Exactly one of the two flags is set, so a case either skips or fails to show, never both.
    JavaAdsFake.userSkips = !showFails;
    JavaAdsFake.showFails = showFails;
    withAds(name, "rewarded", (ads, analytics, net) => Assert.False(watched(ads, net)));
  }

  // An ad the bridge says expired (OGury and AppNext by their ready checks) is fetched again.
  [Theory]
  [InlineData("ogury")] [InlineData("appnext")] [InlineData("youappi")] [InlineData("loopme4")] [InlineData("amazon")]
  public void anExpiredAdIsFetchedAgain(string name) => withAds(name, "interstitial", (ads, analytics, net) => {
    // Exactly one fake ad holds a loaded ad; expiring it must lead to a second Done fetch and two
    // loads in total.
    Fakes.ads.Single(a => a.hasAd).expire();
    Assert.True(AnalyticsScenario.waitFor(() => fetches(analytics, net).Count(k => k == AdFetchReportState.Done) == 2));
    Assert.Equal(2, Fakes.ads.Sum(a => a.loads));
  });

  // The debug console's entries for the network make, load, check and show its ads through the bridge.
  [Theory]
  [InlineData("inmobi", "interstitial")] [InlineData("aerserv2", "rewarded")] [InlineData("revmob", "banner")]
  public void theDebugConsoleEntriesRun(string name, string kind) => withAds(name, kind, (ads, analytics, net) => {
    var console = com.beltelor.LORVARELLib.Components.DebugConsole.DConsole.instance;
    console.show();
    // The console groups its commands by the network's name, so only this network's entries run.
    var commands = console.commands.Where(c => c.group == net.ToString()).ToArray();
    // Ads made before the commands are skipped, so only ads the commands create are checked; a
    // banner counts once loaded, while other ads also need a show.
    var made = Fakes.ads.Count;
    foreach (var c in commands) { console.run(c.group, c.name); EngineHost.frames(2); }
    Assert.Contains(Fakes.ads.Skip(made), a => a.loads > 0 && (a is StandardBanner || a.shows > 0));
  });

  // The bridge gets the player's age and gender.
  [Fact]
  public void revMobGetsThePlayersAgeAndGender() {
    // The configs are written to a temporary folder, obrovia.json is parsed, and the folder is
    // deleted once the config object is built.
    var folder = AdsScenario.writeConfigs(new[] { "rewarded" }, new[] { AdNetwork.RevMob });
    var cfg = new LORVARELConfig(
      com.beltelor.LORVARELLib.Configuration.Config.parseJson(File.ReadAllText(Path.Combine(folder, "obrovia.json"))).rightValue.get,
      Option<GeocodeResult>.None, FallbackAdsCfg.empty, TimingNoOp.instance
    );
    Directory.Delete(folder, true);
    var deps = new AdNetworkProvider.FactoryInitDependencies(cfg, new IapScenario.RecordingAnalytics(),
      new AdTargetingData(Gender.Female.some(), new Age(30).some()), NeverDisposeDisposableTracker.instance);
    // The rewarded functions are forced so that the bridge calls checked below get made.
    AdNetworkProvider.factories.Single(f => f.adNetwork == AdNetwork.RevMob).create(deps, TimingNoOp.instance).get.rewardedFns.get.strict.forSideEffects();
    Assert.Contains(Fakes.calls, c => c.method == "setUserGender");
    Assert.Contains(Fakes.calls, c => c.method == "setUserAgeRangeMin");
  }

  // The served skip mode reaches the interstitial bridge.
  [Fact]
  public void inneractiveInterstitialsTakeTheSkipMode() => withAds("inneractive", "interstitial", (ads, analytics, net) =>
    Assert.Equal((int) InneractiveInterstitialSkip.Mode.MinTime, Fakes.ads.OfType<Android.com.beltelor.inneractive.interstitial.Interstitial>().Single().args.Last())
  );

  [Fact]
  public void anExpandedInneractiveBannerBlocksUIInput() => withAds("inneractive", "banner", (ads, analytics, net) => {
    ads.showBanner("level");
    var banner = Fakes.ads.OfType<Android.com.beltelor.inneractive.banner.Banner>().Single();
    foreach (var expanded in new[] { true, false }) {
      // Expanding must disable UI input without a spinner, and collapsing must enable it again;
      // three frames give the signal time to update.
      banner.expand(expanded);
      EngineHost.frames(3);
      Assert.Equal(expanded ? AdNetworkSignals.DisableUIInput.WithoutSpinner : AdNetworkSignals.DisableUIInput.False,
        ads.signals.disableUiInput.value);
    }
  });

  [Fact]
  public void aJavaCallbackReachesItsListenerOnTheMainThread() {
    var main = Thread.CurrentThread;
    var listener = new InMobiAdListener();
    Thread heard = null;
    listener.adLoadSucceeded += () => heard = Thread.CurrentThread;
    // The callback is raised on another thread and joined, yet the handler has not run until the
    // next frame, and then it runs on the test's main thread.
    var java = new Thread(() => listener.Invoke("onAdLoadSucceeded", new object[0]));
    java.Start();
    java.Join();
    Assert.Null(heard);
    EngineHost.frame();
    Assert.Same(main, heard);
  }
}
