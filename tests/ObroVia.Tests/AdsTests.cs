using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.devel_utils;
using com.beltelor.LORVARELLib.dispose;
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
using com.beltelor.ObroVia.FallbackAds;
using com.beltelor.ObroVia.FallbackAds.scriptable_objects;
using com.beltelor.ObroVia.FallbackAds.views;
using UnityEngine;
using Xunit;
using static com.beltelor.ObroVia.AdNetworks.waterfall_controller.AdFetchReportState;

public class AdsTests {
  static readonly AdNetwork[] test = { AdNetwork.TestNetwork };
  static readonly string[] interstitial = { "interstitial" };

  public AdsTests() {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
  }

  // One start of the game; the body's asserts run while the ads live.
  static void game(
    string[] kinds, AdNetwork[] networks, Act<LORVARELAds, List<IAnalyticsEvent>> body, Action setup = null,
    Act<JsonObject> edit = null, bool withFallback = false
  ) => AdsScenario.session("test", kinds, networks, (ads, analytics) => body(ads.get, analytics.events), setup, edit, withFallback);

  static List<AdFetchReportState> fetches(List<IAnalyticsEvent> events, AdNetwork network) =>
    events.OfType<AE_LORVARELAds_AdFetch>().Where(e => e.network == network).Select(e => e.kind).ToList();

  static bool waitFetches(List<IAnalyticsEvent> events, AdNetwork network, int done) =>
    AnalyticsScenario.waitFor(() => fetches(events, network).Count(k => k == Done) >= done);

  [Fact]
  public void theAdsStartWithTheEnabledNetworksButNotAfterAPurchaseNorInTheEditor() {
    // AdMob has no keys in the config: it fails to start and is skipped.
    game(interstitial, new[] { AdNetwork.AdMob, AdNetwork.TestNetwork }, (ads, events) => {
      Assert.IsType<LorvarelAdsImpl>(ads);
      Assert.True(ads.networkInitialized(AdNetwork.TestNetwork));
      Assert.False(ads.networkInitialized(AdNetwork.Kidoz));
      Assert.Contains(events, e => e is AE_LORVARELAds_AdNetworkInit i && i.network == AdNetwork.TestNetwork);
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 1));
    }, edit: cfg => cfg.Remove("admob"));
    AdsScenario.session("purchased", interstitial, test, (ads, _) => Assert.True(ads.isNone), somethingEverPurchased: true);
    game(interstitial, test, (ads, _) => Assert.IsType<LorvarelAdsLoggerImpl>(ads), () => Application.isEditor = true);
  }

  [Fact]
  public void theWaterfallReportsEachFetchStepAndRepeatsANetwork() {
    game(interstitial, test, (ads, events) => {
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 1));
      Assert.Equal(new[] { Start, Delayed, Done }, fetches(events, AdNetwork.TestNetwork));
      Assert.Equal(AdNetwork.TestNetwork, ads.showInterstitial("menu").get);
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 2));
    }, edit: cfg => {
      var w = cfg["interstitials"]["waterfall"];
      w["ad-fetch-timeout"] = 2000;
      w["networks"][0]["times"] = 2;
    });
  }

  [Fact]
  public void anInterstitialIsShownOnceAnAdIsReadyAndNotWithinTheCooldown() {
    game(interstitial, test, (ads, events) => {
      Assert.True(ads.showInterstitial("menu").isNone);
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 1));
      Assert.Equal(AdNetwork.TestNetwork, ads.showInterstitial("menu").get);
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 2));
      Assert.True(ads.showInterstitial("menu").isNone);
      EngineHost.frames(30 * 60);
      Assert.Equal(AdNetwork.TestNetwork, ads.showInterstitial("menu").get);
      var tries = events.OfType<AE_LORVARELAds_TryShowAd>().ToList();
      Assert.Equal(new[] { false, true, true }, tries.Select(t => t.filledWith.isSome));
    });
  }

  [Fact]
  public void aRewardedVideoTellsWhetherItWasWatched() {
    game(new[] { "rewarded" }, test, (ads, events) => {
      Assert.False(ads.rewardedAdAvailable.value);
      Assert.True(AnalyticsScenario.waitFor(() => ads.rewardedAdAvailable.value));
      DevelQuestion.answer = false.some();
      var result = ads.showRewarded("shop").get;
      Assert.Equal(AdNetwork.TestNetwork, result.network);
      Assert.False(result.videoWatched.value.get);
      Assert.False(ads.rewardedAdAvailable.value);
      Assert.Contains(events, e => e is AE_LORVARELAds_IncentivizedView v && !v.fullView && v.screenName == "shop");
    });
    DevelQuestion.answer = Option<bool>.None;
  }

  [Fact]
  public void theFallbackBannerShowsWhenNoNetworkFillsAndHides() {
    game(new[] { "banner" }, new AdNetwork[0], (ads, _) => {
      Assert.False(ads.bannerLoaded);
      Assert.Equal(AdNetwork.Fallback, ads.showBanner("level").get);
      Assert.Equal(AdNetwork.Fallback, ads.bannerShowing.value.get);
      EngineHost.frames(60);
      var view = AdsJobs.onScreen<FallbackBannerAdView>().get;
      var first = view.image.texture.name;
      EngineHost.frames((int) view.showNextBannerAfterXSec * 60 + 60);
      Assert.NotEqual(first, view.image.texture.name);
      ads.hideBanner();
      Assert.True(ads.bannerShowing.value.isNone);
      Assert.False(view.canvas.gameObject.activeInHierarchy);
    }, withFallback: true);
  }

  [Fact]
  public void theOfferwallIsTheWeightedNetworksOne() {
    game(new[] { "offerwall" }, new[] { AdNetwork.Kidoz }, (ads, _) => {
      var offerwall = ads.offerwall.get.strict;
      Assert.Equal(AdNetwork.Kidoz, offerwall.network);
      offerwall.fns.rightValue.get.enable();
      Assert.True(AnalyticsScenario.waitFor(() => KidozSDK.KidozFake.session.panelVisible));
      Assert.Equal((KidozSDK.Kidoz.PANEL_TYPE.BOTTOM, KidozSDK.Kidoz.HANDLE_POSITION.CENTER), KidozSDK.KidozFake.session.panel);
    }, edit: cfg => cfg["offerwalls"].AsArray().Add(new JsonObject { ["name"] = "supersonic", ["weight"] = 0 }));
  }

  static List<string> fallbackShown(List<IAnalyticsEvent> events) => events.OfType<AE_LORVARELAds_FallbackInterstitial>()
    .Select(e => e.crunchy.queryParams.ToDictionary(kv => kv.Key, kv => kv.Value))
    .Where(q => q["kind"] == "shown").Select(q => q["app-id"]).ToList();

  [Fact]
  public void fallbackInterstitialsGoRoundOpenTheStoreAndSkipInstalledApps() {
    Act<JsonObject> noCooldown = cfg => cfg["interstitials"]["cooldown-between-interstitials"] = 0;
    game(interstitial, new AdNetwork[0], (ads, events) => {
      foreach (var download in new[] { false, true, false }) {
        Assert.Equal(AdNetwork.Fallback, ads.showInterstitial("menu").get);
        AdsJobs.pressFallback(download);
      }
      var shown = fallbackShown(events);
      Assert.Equal(shown[0], shown[2]);
      Assert.NotEqual(shown[0], shown[1]);
      Assert.Equal(new[] { AdEvent.Shown, AdEvent.Closed, AdEvent.Shown, AdEvent.Clicked, AdEvent.Shown, AdEvent.Closed },
        events.OfType<AE_LORVARELAds_InterstitialDisplayed>().Select(e => e.evt));
      Assert.Equal($"https://play.google.com/store/apps/details?id={shown[1]}&referrer=utm_source%3Dobrovia%26utm_medium%3Dfallback_interstitial",
        EngineHost.openedUrls.Single());
    }, edit: noCooldown, withFallback: true);
    game(interstitial, new AdNetwork[0], (ads, events) => {
      for (var i = 0; i < 2; i++) {
        ads.showInterstitial("menu");
        AdsJobs.pressFallback(false);
      }
      Assert.Equal(new[] { "com.beltelor.hawkshaw", "com.beltelor.hawkshaw" }, fallbackShown(events));
    }, () => Application.identifier = "com.beltelor.pelvirix", noCooldown, true);
  }

  // A fallback interstitial whose image is missing ends at once, and the next one is closed once.
  [Fact]
  public void aFallbackInterstitialWhoseImageFailsLeavesNothingBehind() {
    game(interstitial, new AdNetwork[0], (ads, events) => {
      ads.showInterstitial("menu");
      EngineHost.frames(5);
      ads.showInterstitial("menu");
      AdsJobs.pressFallback(false);
      Assert.Equal(new[] { AdEvent.Shown, AdEvent.Shown, AdEvent.Closed }, events.OfType<AE_LORVARELAds_InterstitialDisplayed>().Select(e => e.evt));
    }, () => {
      PlayerPrefs.DeleteKey("FallbackInterstitialAdsController|lastShownAdIdx");
      var fallbacks = (FallbackAd[]) Resources.Load<FallbackInterstitials>(FallbackInterstitials.fallbackAdPaths.runtimeResourcesAssetPath.unityPath).ads;
      fallbacks[0] = new FallbackAd(fallbacks[0].link, fallbacks[0].appIdentifier, new PathStr("FallbackInterstitials/missing"));
    }, cfg => cfg["interstitials"]["cooldown-between-interstitials"] = 0, true);
  }

  [Fact]
  public void whileAnAdShowsTheSoundFadesAndTheClockPausesAndTheDebugTogglesOverride() {
    game(interstitial, new[] { AdNetwork.Supersonic }, (ads, events) => {
      var paused = new List<bool>();
      ads.signals.pauseTimer.subscribe(ads.tracker, paused.Add);
      Assert.True(waitFetches(events, AdNetwork.Supersonic, 1));
      Assert.Equal(AdNetwork.Supersonic, ads.showInterstitial("menu").get);
      EngineHost.frames(3);
      Assert.True(AudioListener.volume < 1);
      Assert.Equal(new[] { false, true, false }, paused);
      DConsole.instance.show();
      DConsole.instance.commands.Last(c => c.name == "game sound=False").run();
      DConsole.instance.commands.Last(c => c.name == "disable ui input=WithoutSpinner").run();
      EngineHost.frames(30);
      Assert.Equal(0, AudioListener.volume);
      Assert.False(AdsJobs.onScreen<ObroViaBlockUI>().get.spinner.gameObject.activeSelf);
      DConsole.instance.commands.Last(c => c.name == "disable ui input=False").run();
      Assert.True(AdsJobs.onScreen<ObroViaBlockUI>().isNone);
    }, AdsJobs.onIPhone, AdsJobs.supersonicKeys);
  }

  [Fact]
  public void theDebugConsoleInitsTestNetworkShowsAFallbackAndSuicideStopsTheAds() {
    game(interstitial, test, (ads, events) => {
      DConsole.instance.show();
      Assert.Equal(true, DConsole.instance.commands.Last(c => c.name == "TestNetwork initialized?").run());
      DConsole.instance.commands.Last(c => c.name == "Display fallback interstitial").run();
      Assert.Single(fallbackShown(events));
      ads.suicide();
      Assert.True(ads.suicided);
      Assert.True(waitFetches(events, AdNetwork.TestNetwork, 1));
      Assert.True(ads.showInterstitial("menu").isNone);
    }, withFallback: true);
  }

  // A waterfall over networks that the test answers for.
  class Waterfall {
    public readonly Dictionary<AdNetwork, Subject<IAdStatus<string>>> statuses = new();
    public readonly List<AdNetwork> fetched = new();
    public readonly List<(AdNetwork, AdFetchReportState)> reports = new();
    public Option<string> fallback = Option<string>.None;
    public readonly AdWaterfallController<string> controller;

    public Waterfall(int timeoutMs, int resetMs, params AdNetwork[] slots) {
      var inits = slots.Select(n => {
        if (!statuses.ContainsKey(n)) statuses[n] = new Subject<IAdStatus<string>>();
        return AdWaterfallInit.a(n, () => fetched.Add(n), statuses[n]);
      }).ToList();
      controller = new AdWaterfallController<string>(
        inits, new AdWaterfallControllerConfig(new Duration(timeoutMs), new Duration(resetMs)),
        (n, s) => reports.Add((n, s)), Log.d, () => fallback, TimingNoOp.instance
      );
    }

    public void push(AdNetwork network, IAdStatus<string> status) {
      statuses[network].push(status);
      EngineHost.frame();
    }

    public string show() {
      var ad = controller.retrieveAd().get;
      ad.consumed();
      EngineHost.frame();
      return ad.value;
    }
  }

  [Fact]
  public void theWaterfallGoesInOrderWithRepeatsReportsFailuresAndResetsAtOnceAfterAShownAd() {
    var w = new Waterfall(5000, 30000, AdNetwork.AdMob, AdNetwork.Chartboost, AdNetwork.Chartboost);
    w.push(AdNetwork.AdMob, AdStatus<string>.Failure.noFillInstance);
    w.push(AdNetwork.Chartboost, AdStatus<string>.GotAd.a("c1"));
    Assert.Equal("c1", w.show());
    Assert.Equal(new[] { AdNetwork.AdMob, AdNetwork.Chartboost, AdNetwork.Chartboost }, w.fetched);
    w.push(AdNetwork.Chartboost, AdStatus<string>.Failure.generalInstance);
    Assert.Equal(AdNetwork.AdMob, w.fetched.Last());
    Assert.Equal(new[] { Start, NoFill, Start, Done, Start, Fail, Start }, w.reports.Select(r => r.Item2));
  }

  [Fact]
  public void aNetworkSlowerThanTheTimeoutIsDelayedAndTheNextOneIsTried() {
    var w = new Waterfall(1000, 30000, AdNetwork.AdMob, AdNetwork.Chartboost);
    EngineHost.frames(59);
    Assert.Equal(new[] { AdNetwork.AdMob }, w.fetched);
    EngineHost.frames(3);
    Assert.Contains((AdNetwork.AdMob, Delayed), w.reports);
    Assert.Equal(new[] { AdNetwork.AdMob, AdNetwork.Chartboost }, w.fetched);
    w.push(AdNetwork.Chartboost, AdStatus<string>.GotAd.a("c"));
    w.push(AdNetwork.AdMob, AdStatus<string>.GotAd.a("a"));
    Assert.Equal("a", w.show());
  }

  [Fact]
  public void withoutAShownAdTheWaterfallWaitsTheResetMinPeriod() {
    var w = new Waterfall(5000, 30000, AdNetwork.AdMob);
    w.push(AdNetwork.AdMob, AdStatus<string>.Failure.noFillInstance);
    EngineHost.frames(29 * 60);
    Assert.Single(w.fetched);
    EngineHost.frames(2 * 60);
    Assert.Equal(2, w.fetched.Count);
  }

  [Fact]
  public void aReadyNetworkOfAUsedSlotIsRetrievedOutOfOrder() {
    var w = new Waterfall(5000, 30000, AdNetwork.AdMob, AdNetwork.Chartboost);
    w.push(AdNetwork.AdMob, AdStatus<string>.GotAd.a("a1"));
    Assert.Equal("a1", w.show());
    Assert.Equal(AdNetwork.Chartboost, w.fetched.Last());
    w.push(AdNetwork.AdMob, AdStatus<string>.GotAd.a("a2"));
    var ad = w.controller.retrieveAd().get;
    Assert.Equal((AdNetwork.AdMob, "a2"), (ad.network, ad.value));
  }

  [Fact]
  public void anExpiredAdIsFetchedAgainAndWithNoAdTheFallbackIsGiven() {
    var w = new Waterfall(5000, 30000, AdNetwork.AdMob);
    w.push(AdNetwork.AdMob, AdStatus<string>.GotAd.a("a"));
    Assert.True(w.controller.hasAd.value);
    w.push(AdNetwork.AdMob, AdStatus<string>.AdExpired.instance);
    Assert.False(w.controller.hasAd.value);
    Assert.Equal(new[] { AdNetwork.AdMob, AdNetwork.AdMob }, w.fetched);
    Assert.Equal(AdExpired, w.reports[2].Item2);
    Assert.True(w.controller.retrieveAd().isNone);
    w.fallback = "house".some();
    var ad = w.controller.retrieveAd().get;
    Assert.Equal((AdNetwork.Fallback, "house"), (ad.network, ad.value));
  }

  static Option<IAdNetworkProvider> provider(AdNetwork network, Act<JsonObject> edit) {
    var json = JsonNode.Parse(File.ReadAllText(Path.Combine(GameScenario.configsFolder, "obrovia.json"))).AsObject();
    edit(json);
    var cfg = new LORVARELConfig(Config.parseJson(json.ToJsonString()).rightValue.get, Option<GeocodeResult>.None,
      FallbackAdsCfg.empty, TimingNoOp.instance);
    using var collector = new Servers.CrunchyCollector(com.beltelor.Cryptography.CryptoHash.crunchyKey.ToArray());
    var analytics = AdsScenario.analytics(collector);
    analytics.print = false;
    var deps = new AdNetworkProvider.FactoryInitDependencies(
      cfg, analytics, new AdTargetingData(Option<Gender>.None, Option<Age>.None), new DisposableTracker()
    );
    return AdNetworkProvider.factories.First(f => f.adNetwork == network).create(deps, TimingNoOp.instance);
  }

  [Fact]
  public void aProviderIsMadeForItsPlatformWhenTheConfigOrTheDebugConsoleEnablesIt() {
    Act<JsonObject> none = cfg => {
      foreach (var k in new[] { "interstitials", "rewarded" }) cfg[k]["waterfall"]["networks"] = new JsonArray();
    };
    bool initialized() {
      DConsole.instance.show();
      return (bool) DConsole.instance.commands.Last(c => c.name == "TestNetwork initialized?").run();
    }
    var p = provider(AdNetwork.TestNetwork, cfg => { }).get;
    Assert.True(p.interstitialFns.isSome && p.rewardedFns.isSome && p.bannerFns.isNone);
    Assert.False(initialized());
    provider(AdNetwork.TestNetwork, cfg => { cfg["force-init-ad-networks"] = new JsonArray("test-network"); });
    Assert.True(initialized());
    Assert.True(provider(AdNetwork.TestNetwork, none).isNone);
    Assert.True(provider(AdNetwork.TestNetwork, cfg => {
      none(cfg);
      cfg["banners"]["waterfall"]["networks"] = new JsonArray(new JsonObject { ["ad-net"] = "test-network", ["times"] = 1 });
    }).isNone);
    AdNetworkProvider.devForceInitAdNetworks.value = ImmutableHashSet.Create(AdNetwork.TestNetwork);
    try { Assert.True(provider(AdNetwork.TestNetwork, none).get.interstitialFns.isSome); }
    finally { AdNetworkProvider.devForceInitAdNetworks.value = ImmutableHashSet<AdNetwork>.Empty; }
    Act<JsonObject> kidoz = cfg => cfg["offerwalls"] = new JsonArray(new JsonObject { ["name"] = "kidoz", ["weight"] = 1 });
    Assert.True(provider(AdNetwork.Kidoz, kidoz).isSome);
    Application.platform = RuntimePlatform.IPhonePlayer;
    Assert.True(provider(AdNetwork.Kidoz, kidoz).isNone);
  }

  [Fact]
  public void offerwallWeightsPickTheNetwork() {
    OfferwallsCfg cfg(float supersonic) => new OfferwallsCfg(ImmutableList.Create(
      new OfferwallsCfg.OfferwallEntry(AdNetwork.Kidoz, 1), new OfferwallsCfg.OfferwallEntry(AdNetwork.Supersonic, supersonic)
    ));
    Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal(AdNetwork.Kidoz, cfg(0).randomType.get));
    var kidoz = Enumerable.Range(0, 400).Count(_ => cfg(3).randomType.get == AdNetwork.Kidoz);
    Assert.InRange(kidoz, 50, 150);
  }
}
