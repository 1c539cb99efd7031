using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdColony;
using ChartboostSDK;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using GoogleMobileAds.Api;
using KidozSDK;
using Newtonsoft.Json.Linq;
using tv.superawesome.sdk.publisher;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class AdNetworksTests : IDisposable {
  public AdNetworksTests() {
    AndroidScenario.startOnDevice();
    EngineHost.printLogs = false;
    TestRun.freshConsole();
  }

  public void Dispose() => host(clicks: false);

  // The networks whose interstitials tell no click, and Unity Ads, whose interstitials tell nothing.
  static readonly AdNetwork[] noClicks = { AdNetwork.AdColony, AdNetwork.AppLovin, AdNetwork.Kidoz };

  // What each SDK stand-in recorded from the adapter's init.
  static readonly Dictionary<AdNetwork, Fn<string>> initValue = new() {
    [AdNetwork.Chartboost] = () => ChartboostFake.session.appId, [AdNetwork.AppLovin] = () => AppLovinFake.session.sdkKey,
    [AdNetwork.AdColony] = () => AdColonyFake.session.appId, [AdNetwork.UnityAds] = () => UnityAdsFake.session.gameId,
    [AdNetwork.Supersonic] = () => IronSourceFake.session.appKey, [AdNetwork.Kidoz] = () => KidozFake.session.publisherID,
    [AdNetwork.MoPub] = () => MoPubFake.session.pluginAdUnits.First(), [AdNetwork.AdBuddiz] = () => AdBuddizFake.session.publisherKey
  };

  static void host(bool noFill = false, bool skips = false, bool clicks = true, bool showFails = false) {
    AdMobFake.noFill = ChartboostFake.noFill = AppLovinFake.noFill = AdColonyFake.noFill = UnityAdsFake.noFill =
      IronSourceFake.noFill = SuperAwesomeFake.noFill = KidozFake.noFill = MoPubFake.noFill = AdBuddizFake.noFill = noFill;
    AdMobFake.userSkips = ChartboostFake.userSkips = AppLovinFake.userSkips = AdColonyFake.userSkips = UnityAdsFake.userSkips =
      IronSourceFake.userSkips = SuperAwesomeFake.userSkips = KidozFake.userSkips = MoPubFake.userSkips = AdBuddizFake.userSkips = skips;
    AdMobFake.userClicks = ChartboostFake.userClicks = AppLovinFake.userClicks = IronSourceFake.userClicks =
      SuperAwesomeFake.userClicks = MoPubFake.userClicks = AdBuddizFake.userClicks = clicks;
    KidozFake.showFails = MoPubFake.showFails = showFails;
    AdColonyFake.interstitialZones.Add("vz-interstitial");
  }

  // The served config with the network's keys, and the network alone in the kind's waterfall.
  static LORVARELConfig config(AdNetwork network, AdType kind) {
    JObject read(params string[] path) => JObject.Parse(File.ReadAllText(Path.Combine(path.Prepend(GameScenario.configsFolder).ToArray())));
    var json = read("obrovia.json");
    if (File.Exists(AdsScenario.networkConfigFile(network))) json.Merge(JObject.Parse(File.ReadAllText(AdsScenario.networkConfigFile(network))));
    foreach (var section in new[] { "interstitials", "banners", "rewarded" }) json[section]["waterfall"]["networks"] = new JArray();
    var entry = new JObject { ["ad-net"] = network.name(), ["times"] = 1 };
    if (kind == AdType.Offerwall) json["offerwalls"] = new JArray(new JObject { ["name"] = network.name(), ["weight"] = 1 });
    else ((JArray) json[kind == AdType.Banner ? "banners" : kind == AdType.Interstitial ? "interstitials" : "rewarded"]["waterfall"]["networks"]).Add(entry);
    return new LORVARELConfig(
      Config.parseJson(json.ToString()).rightValue.get, Option<GeocodeResult>.None, FallbackAdsCfg.empty, TimingNoOp.instance
    );
  }

  static Option<IAdNetworkProvider> create(AdNetwork network, AdType kind) =>
    AdNetworkProvider.factories.Single(f => f.adNetwork == network).create(new AdNetworkProvider.FactoryInitDependencies(
      config(network, kind), new LORVARELAnalyticsStackDevel(Option<CrunchyParams>.None, Log.d),
      new AdTargetingData(Option<Gender>.None, Option<Age>.None), new DisposableTracker()
    ), TimingNoOp.instance);

  // The network's provider from the factories, fetched through a waterfall of it alone, and its ad shown as the game
  // does: what the waterfall reported and what the show brought back, in order.
  static List<string> serve(AdNetwork network, AdType kind, Action afterFetch = null) {
    var provider = create(network, kind).get;
    var seen = new List<string>();
    var fetching = true;
    void fetch<A>(AdWaterfallInit<A> init, Act<A> show) {
      var waterfall = new AdWaterfallController<A>(
        new[] { init }, new AdWaterfallControllerConfig(new Duration(8000), new Duration(30000)),
        (n, state) => { if (fetching) seen.Add(state.ToString()); }, Log.d, () => Option<A>.None, TimingNoOp.instance
      );
      EngineHost.frames(360);
      afterFetch?.Invoke();
      EngineHost.frames(60);
      fetching = false;
      foreach (var ad in waterfall.retrieveAd()) { show(ad.value); ad.consumed(); }
    }
    var watched = Option<Future<bool>>.None;
    if (kind == AdType.Interstitial)
      fetch(provider.interstitialFns.get.strict.init, show => seen.Add(show(evt => seen.Add(evt.ToString())).result.isLeft ? "show failed" : "show"));
    if (kind == AdType.Rewarded) fetch(provider.rewardedFns.get.strict.init, show => watched = show().result.rightValue);
    if (kind == AdType.Banner)
      fetch(provider.bannerFns.get.strict.init, banner => {
        seen.Add(banner.show().result.isLeft ? "show failed" : "show");
        banner.hide();
      });
    EngineHost.frames(30);
    foreach (var w in watched) seen.Add($"watched {w.value}");
    return seen;
  }

  [Theory]
  [InlineData(AdNetwork.AdMob, AdType.Banner, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.Chartboost, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.AppLovin, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.AdColony, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.UnityAds, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.Supersonic, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.SuperAwesome3, AdType.Banner, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.SuperAwesomeVideo5, AdType.Interstitial)]
  [InlineData(AdNetwork.Kidoz, AdType.Banner, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.MoPub, AdType.Banner, AdType.Interstitial, AdType.Rewarded)]
  [InlineData(AdNetwork.AdBuddiz, AdType.Interstitial, AdType.Rewarded)]
  public void eachNetworkFillsAndShowsItsKinds(AdNetwork network, params AdType[] kinds) {
    host();
    foreach (var kind in kinds) {
      AndroidScenario.startOnDevice();
      var clicked = noClicks.Contains(network) ? new string[0] : new[] { "Clicked" };
      var told = network == AdNetwork.UnityAds ? new string[0] : new[] { "Shown" }.Concat(clicked).Append("Closed");
      var shown = kind == AdType.Interstitial ? told.Prepend("show") : new[] { kind == AdType.Banner ? "show" : "watched Some(True)" };
      Assert.Equal(new[] { "Start", "Done" }.Concat(shown), serve(network, kind));
      foreach (var recorded in initValue.GetValueOrDefault(network).opt())
        Assert.Contains($"\"{recorded()}\"", File.ReadAllText(AdsScenario.networkConfigFile(network)));
    }
  }

  [Theory]
  [InlineData(AdNetwork.AdMob, AdType.Interstitial, "Fail")]
  [InlineData(AdNetwork.Chartboost, AdType.Interstitial, "Fail")]
  [InlineData(AdNetwork.Chartboost, AdType.Rewarded, "NoFill")]
  [InlineData(AdNetwork.AppLovin, AdType.Rewarded, "Fail")]
  [InlineData(AdNetwork.AdColony, AdType.Interstitial, "Fail")]
  [InlineData(AdNetwork.UnityAds, AdType.Rewarded, "NoFill")]
  [InlineData(AdNetwork.Supersonic, AdType.Rewarded, "Fail")]
  [InlineData(AdNetwork.SuperAwesome, AdType.Banner, "NoFill")]
  [InlineData(AdNetwork.Kidoz, AdType.Interstitial, "NoFill")]
  [InlineData(AdNetwork.MoPub, AdType.Banner, "Fail")]
  [InlineData(AdNetwork.AdBuddiz, AdType.Rewarded, "Fail")]
  public void aNetworkWithNoAdReportsItAndShowsNothing(AdNetwork network, AdType kind, string report) {
    host(noFill: true);
    Assert.Equal(new[] { "Start", report }, serve(network, kind));
  }

  [Theory]
  [InlineData(AdNetwork.AdMob)]
  [InlineData(AdNetwork.Chartboost)]
  [InlineData(AdNetwork.AppLovin)]
  [InlineData(AdNetwork.AdColony)]
  [InlineData(AdNetwork.UnityAds)]
  [InlineData(AdNetwork.Supersonic)]
  [InlineData(AdNetwork.SuperAwesome2)]
  [InlineData(AdNetwork.Kidoz)]
  [InlineData(AdNetwork.MoPub)]
  [InlineData(AdNetwork.AdBuddiz)]
  [InlineData(AdNetwork.Kidoz, true)]
  [InlineData(AdNetwork.MoPub, true)]
  public void aSkippedOrUnshownRewardedVideoIsNotWatched(AdNetwork network, bool showFails = false) {
    host(skips: !showFails, showFails: showFails);
    Assert.Equal(new[] { "Start", "Done", "watched Some(False)" }, serve(network, AdType.Rewarded));
  }

  // An AdMob interstitial is destroyed once shown or once its load failed; the next one, if any, is loading.
  [Theory]
  [InlineData(false, 1)]
  [InlineData(true, 0)]
  public void anAdMobInterstitialIsDestroyedWhenDone(bool noFill, int alive) {
    host(noFill: noFill);
    serve(AdNetwork.AdMob, AdType.Interstitial);
    Assert.Equal(alive, AdMobFake.session.interstitials);
  }

  [Theory]
  [InlineData(AdNetwork.AdColony, AdType.Interstitial)]
  [InlineData(AdNetwork.MoPub, AdType.Rewarded)]
  [InlineData(AdNetwork.MoPub, AdType.Banner)]
  [InlineData(AdNetwork.Supersonic, AdType.Rewarded)]
  public void anExpiredAdIsFetchedAgain(AdNetwork network, AdType kind) {
    host();
    Action expire = network == AdNetwork.AdColony ? AdColonyFake.expire : network == AdNetwork.MoPub ? MoPubFake.expire : IronSourceFake.expire;
    Assert.Equal(new[] { "Start", "Done", "AdExpired", "Start", "Done" }, serve(network, kind, expire).Take(5));
  }

  // The network's debug console entries: loading ("|" between steps), asking whether it has an ad, showing it; the ad's
  // end reaches the log, or the shown ad is gone.
  [Theory]
  [InlineData(AdNetwork.AdMob, "Create Interstitial|Load Interstitial", "Has Interstitial?", "Show Interstitial", "OnAdClosed")]
  [InlineData(AdNetwork.Chartboost, "Cache Interstitial", "Has Interstitial?", "Show Interstitial", "report(Closed)")]
  [InlineData(AdNetwork.AppLovin, "Preload interstitial", "Interstitial loaded?", "Show Interstitial", "report(Closed)")]
  [InlineData(AdNetwork.AdColony, "Load interstitial", "Has interstitial?", "Show interstitial", "report(Closed)")]
  [InlineData(AdNetwork.UnityAds, "Interstitial state", "Interstitial Ready?", "Show Interstitial", "Result: Finished")]
  [InlineData(AdNetwork.Supersonic, "Load Interstitial", "Has Interstitial?", "Show Interstitial", "report(Closed)")]
  [InlineData(AdNetwork.SuperAwesome, "banner create id = AdId(id: 14)", "banner hasAdAvailable", "banner play", "event: adShown")]
  [InlineData(AdNetwork.Kidoz, "Load Interstitial", "Interstitial loaded?", "Show Interstitial", "report(Closed)")]
  [InlineData(AdNetwork.MoPub, "Request interstitial", null, "Show interstitial", "report(Closed)")]
  [InlineData(AdNetwork.AdBuddiz, "Fetch Rewarded", "Has Rewarded?", "Show Rewarded", null)]
  public void theDebugConsoleLoadsAndShowsTheNetworksAds(AdNetwork network, string load, string has, string show, string end) {
    host();
    create(network, AdType.Interstitial).get.interstitialFns.get.strict.forSideEffects();
    DConsole.instance.show();
    object run(string name) => DConsole.instance.run(network.ToString(), name).get;
    foreach (var step in load.Split('|')) run(step);
    EngineHost.frames(360);
    if (has != null) Assert.Contains("True", run(has).ToString());
    var logs = new List<string>();
    Application.LogCallback logged = (message, stackTrace, type) => logs.Add(message);
    Application.logMessageReceived += logged;
    run(show);
    EngineHost.frames(60);
    Application.logMessageReceived -= logged;
    if (end != null) Assert.Contains(logs, l => l.Contains(end));
    else Assert.Contains("False", run(has).ToString());
  }

  [Fact]
  public void eachSuperAwesomeTierLoadsItsOwnSlot() {
    host();
    serve(AdNetwork.SuperAwesome6, AdType.Banner);
    Assert.Equal(new int?[] { 64 }, UnityEngine.Object.FindObjectsOfType<SABannerAd>().Select(b => b.placementId).Distinct());
  }
}
