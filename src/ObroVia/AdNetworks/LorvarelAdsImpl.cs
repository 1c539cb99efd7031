/*
 * Builds the ad providers from their factories, then one waterfall each for interstitials,
 * rewarded ads and banners from the providers of the networks the config lists. The show methods
 * take a ready ad from their waterfall, mark it consumed, report the attempt to analytics and give
 * back the network that filled it. Interstitials also need the first-ad delay and the cooldown to
 * have passed, and only one banner is shown at a time. After suicide every show call gives None.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  // The game's ads: the providers that the config enables, one waterfall per ad type, and the calls the game makes.
  public class LorvarelAdsImpl : LORVARELAds {
    readonly LORVARELAnalytics analytics;
    readonly InterstitialsCfg interstitialsCfg;
    readonly ImmutableList<IAdNetworkProvider> providers;
    readonly AdWaterfallController<ShowInterstitialFn> interstitials;
    readonly AdWaterfallController<ShowRewardedFn> rewarded;
    readonly AdWaterfallController<BannerShowHideFns> banners;
    readonly IRxRef<Option<AdNetwork>> _bannerShowing = RxRef.a(Option<AdNetwork>.None);
    /// <summary>
    /// Taken at construction; firstInterstitialDelay is counted from here.
    /// </summary>
    readonly float startedAt = Time.realtimeSinceStartup;
    Option<BannerShowHideFns> shownBanner = Option<BannerShowHideFns>.None;
    /// <summary>
    /// Set only after an interstitial is shown without failure.
    /// </summary>
    Option<float> lastInterstitialAt = Option<float>.None;

    public IDisposableTracker tracker { get; } = new DisposableTracker();
    public AdNetworkSignals signals { get; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public bool suicided { get; private set; }

    public LorvarelAdsImpl(LORVARELConfig cfg, LORVARELAnalytics analytics, AdTargetingData targetingData, ITiming timing) {
      this.analytics = analytics;
      interstitialsCfg = cfg.interstitials;
      var deps = new AdNetworkProvider.FactoryInitDependencies(cfg, analytics, targetingData, tracker);
      // Each factory may give any number of providers.
      using (timing.frameScope("providers"))
        providers = AdNetworkProvider.factories.SelectMany(f => f.create(deps, timing)).ToImmutableList();
      signals = providers.Select(p => p.signals).ToList().fold();
      // The first provider of the config's chosen offerwall network that has an offerwall; later
      // providers aren't asked.
      offerwall = cfg.offerwalls.randomType.flatMap(network =>
        providers.Where(p => p.network == network).SelectMany(p => p.offerwall).FirstOrDefault().opt()
      );

      interstitials = waterfall(
        cfg.interstitials.waterfallConfig, AdType.Interstitial, p => p.interstitialFns.map(f => f.strict.init),
        cfg.interstitials.retrieveFallbackInterstitial, timing
      );
      rewarded = waterfall(
        cfg.rewarded.waterfallConfig, AdType.Rewarded, p => p.rewardedFns.map(f => f.strict.init),
        () => Option<ShowRewardedFn>.None, timing
      );
      banners = waterfall(
        cfg.banners.waterfallConfig, AdType.Banner, p => p.bannerFns.map(f => f.strict.init),
        cfg.banners.retrieveFallbackBanner, timing
      );
    }

    // The providers' fetch and show functions, in the config's order, as the slots of one waterfall.
    AdWaterfallController<A> waterfall<A>(
      AdWaterfallConfig config, AdType type, Fn<IAdNetworkProvider, Option<AdWaterfallInit<A>>> init,
      Fn<Option<A>> retrieveFallback, ITiming timing
    ) {
      // Caches the init per network, so a network listed twice in the config is started once and
      // fills both its slots: networks A, B, A give slots A, B, A with one A init.
      var inits = new Dictionary<AdNetwork, Option<AdWaterfallInit<A>>>();
      var slots = config.networks.SelectMany(network => {
        // Lazy SelectMany with FirstOrDefault: providers are tried in order, and those after the
        // first that gives an init are not started. A network with no init yields no slot.
        if (!inits.ContainsKey(network))
          inits[network] = providers.Where(p => p.network == network).SelectMany(p => {
            // The network's SDK starts here: one that fails is skipped, as a factory that fails is.
            try { return init(p); }
            catch (Exception e) {
              Log.d.error($"Error while starting {network}, skipping", e);
              return Option<AdWaterfallInit<A>>.None;
            }
          }).FirstOrDefault().opt();
        return inits[network];
      }).ToList();
      return new AdWaterfallController<A>(
        slots, config.controllerConfig, AdFetchReport_.create(analytics, type), Log.d, retrieveFallback, timing
      );
    }

    /// <summary>
    /// With a first delay of 30 s and a cooldown of 60 s: false at 20 s; true at 40 s with no
    /// interstitial yet; after one at 40 s, false at 90 s and true at 100 s.
    /// </summary>
    bool interstitialCooledDown {
      get {
        var now = Time.realtimeSinceStartup;
        return now - startedAt >= interstitialsCfg.firstInterstitialDelay
          && lastInterstitialAt.fold(true, last => now - last >= interstitialsCfg.cooldownBetweenInterstitials);
      }
    }

    /// <summary>
    /// Without a network the event carries no fill; a network with no failure means the ad was
    /// shown.
    /// </summary>
    void reportTry(AdFormat format, string screen, Option<AdNetwork> network, Option<AdShowFailure> failure) =>
      analytics.report(new AE_LORVARELAds_TryShowAd(
        format, screen, network.map(n => new AE_LORVARELAds_TryShowAd.FilledWith(n, failure))
      ));

    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      // Blocked calls return None without reporting an attempt.
      if (suicided || !interstitialCooledDown) return Option<AdNetwork>.None;
      foreach (var ad in interstitials.retrieveAd()) {
        var result = ad.value(evt => analytics.report(new AE_LORVARELAds_InterstitialDisplayed(ad.network, analyticsScreenName, evt)));
        // The ad is consumed whether or not it showed; a failure is reported, gives None and
        // doesn't start the cooldown.
        ad.consumed();
        reportTry(AdFormat.Interstitial, analyticsScreenName, ad.network.some(), result.result.leftValue);
        if (result.result.isLeft) return Option<AdNetwork>.None;
        lastInterstitialAt = Time.realtimeSinceStartup.some();
        return ad.network.some();
      }
      // No ad was ready: reported as an unfilled attempt.
      reportTry(AdFormat.Interstitial, analyticsScreenName, Option<AdNetwork>.None, Option<AdShowFailure>.None);
      return Option<AdNetwork>.None;
    }

    public IRxVal<bool> rewardedAdAvailable => rewarded.hasAd;

    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      if (suicided) return Option<RewardedAdResult>.None;
      foreach (var ad in rewarded.retrieveAd()) {
        var result = ad.value();
        ad.consumed();
        reportTry(AdFormat.Rewarded, analyticsScreenName, ad.network.some(), result.result.leftValue);
        // Only a shown ad gives a result; its completion is reported with the network and screen.
        return result.result.rightValue.map(watched => {
          watched.onComplete(full => analytics.report(new AE_LORVARELAds_IncentivizedView(ad.network, full, analyticsScreenName)));
          return new RewardedAdResult(ad.network, watched);
        });
      }
      reportTry(AdFormat.Rewarded, analyticsScreenName, Option<AdNetwork>.None, Option<AdShowFailure>.None);
      return Option<RewardedAdResult>.None;
    }

    public bool bannerLoaded => banners.hasAd.value;
    public IRxVal<Option<AdNetwork>> bannerShowing => _bannerShowing;

    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      if (suicided) return Option<AdNetwork>.None;
      // A banner already up is returned as is, without taking or reporting another ad.
      if (_bannerShowing.value.isSome) return _bannerShowing.value;
      foreach (var ad in banners.retrieveAd()) {
        var result = ad.value.show();
        ad.consumed();
        reportTry(AdFormat.Banner, analyticsScreenName, ad.network.some(), result.result.leftValue);
        if (result.result.isLeft) return Option<AdNetwork>.None;
        // Kept so hideBanner can hide this banner.
        shownBanner = ad.value.some();
        _bannerShowing.value = ad.network.some();
        return _bannerShowing.value;
      }
      reportTry(AdFormat.Banner, analyticsScreenName, Option<AdNetwork>.None, Option<AdShowFailure>.None);
      return Option<AdNetwork>.None;
    }

    public void hideBanner() {
      foreach (var banner in shownBanner) banner.hide();
      shownBanner = Option<BannerShowHideFns>.None;
      _bannerShowing.value = Option<AdNetwork>.None;
    }

    /// <summary>
    /// True when any provider exists for the network, even if its SDK failed to start in the
    /// waterfall.
    /// </summary>
    public bool networkInitialized(AdNetwork network) => providers.Any(p => p.network == network);

    public void suicide() {
      // The banner is hidden first, then the tracker is disposed; the flag blocks every later show
      // call.
      hideBanner();
      tracker.Dispose();
      suicided = true;
    }
  }
}
