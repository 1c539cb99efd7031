/*
 * Builds the Android-only AdMob provider factory. The initializer reads the AdMob config, starts
 * the SDK event executor, adds debug-console commands for testing ads by hand, and wraps the
 * config in FactoryData. The setup functions then receive that data and build banner, interstitial
 * and rewarded function sets. Each set reports load outcomes through a Subject that the shared
 * helper constructors consume. Every ad request is built by createRequest, which applies the
 * optional child-directed flag.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Utilities;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.AdNetworks {
  internal class AdMobAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AdMob;

    /// <summary>
    /// The factory is registered for AdNetwork.AdMob with Android as its single supported platform,
    /// and it wires the initializer to the three setup functions.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        adNetwork: AdNetwork.AdMob,
        supportedPlatforms: new [] { RuntimePlatform.Android },
        initializer: initData => {
          var cfg = initData.cfg.admob;
          // Called before any ad object is created in this initializer, so the SDK's callbacks
          // have an executor to run on.
          MobileAdsEventExecutor.Initialize();
          BannerView.LORVARELChanges();
          InterstitialAd.LORVARELChanges();
          RewardBasedVideoAd.LORVARELChanges();
          // This handler runs on every console show, so all the locals below (size, position,
          // child flag, ad options) start again from their defaults each time.
          DConsole.instance.onShow +=
            dc => {
              Fn<AdmobCfg> showCfg = () => cfg;
              var registrar = dc.registrarFor(NETWORK.ToString());
              registrar.register("Show config", showCfg);
              var bannerSize = AdSize.Banner;
              // Choosing a size only affects banners made by a later "Create Banner"; an existing
              // view keeps its size.
              foreach (var t in new [] {
                F.t("banner", AdSize.Banner), F.t("iab banner", AdSize.IABBanner), 
                F.t("leaderboard", AdSize.Leaderboard), F.t("medium rectangle", AdSize.MediumRectangle),
                F.t("smart banner", AdSize.SmartBanner)
              }) {
                registrar.register(
                  $"banner size={t._1}", () => { bannerSize = t._2; }
                );
              }
              var bannerPosition = AdPosition.Top;
              registrar.register("Banner position?", () => bannerPosition);
              foreach (var p in EnumUtils.GetValues<AdPosition>()) {
                registrar.register(
                  $"banner position={p}", () => bannerPosition = p
                );
              }
              // None leaves the child-directed tag off the request entirely, while
              // Some(true/false) sets it explicitly; "Clear" goes back to None.
              var directedForChildren = F.none<bool>();
              registrar.register("For children?", () => directedForChildren);
              registrar.register("Clear for children", () => directedForChildren = directedForChildren.none);
              foreach (var b in DConsole.bools) {
                registrar.register($"For children={b}", () => directedForChildren = b.some());
              }
              var banner = Option<BannerView>.None;
              // Console banners always get logging handlers, whatever the adNetworkLogging flag
              // says.
              registrar.register("Create Banner", () => banner = new BannerView(cfg.bannerId, bannerSize, bannerPosition).tap(registerBannerLogging).some());
              // The child flag is read when the command runs, so changing it affects only later
              // loads.
              registrar.register("Load Banner", () => banner, b => b.LoadAd(createRequest(directedForChildren, "banner").Build()));
              registrar.register("Show Banner", () => banner, b => b.Show());
              registrar.register("Hide Banner", () => banner, b => b.Hide());
              // Resetting to None after Destroy means later commands no longer see the destroyed
              // view.
              registrar.register("Destroy Banner", () => banner, b => {b.Destroy(); banner = banner.none;});
              var interstitial = Option<InterstitialAd>.None;
              // Like console banners, console interstitials always get logging handlers attached.
              registrar.register("Create Interstitial", () => interstitial = new InterstitialAd(cfg.interstitialId).tap(registerInterstitialLogging).some());
              registrar.register("Load Interstitial", () => interstitial, i => i.LoadAd(createRequest(directedForChildren, "interstitial").Build()));
              registrar.register("Has Interstitial?", () => interstitial, i => i.IsLoaded());
              registrar.register("Show Interstitial", () => interstitial, i => i.Show());
              registrar.register("Destroy Interstitial", () => interstitial, i => {
                i.Destroy();
                interstitial = interstitial.none;
              });
              // The rewarded object is a shared singleton that is not bound to a unit, so the unit
              // id from the config is passed on each LoadAd call.
              var rewarded = RewardBasedVideoAd.Instance;
              var adUnitId = cfg.rewardedId;
              if (ObroVia.adNetworkLogging.value) registerRewardedLogging(rewarded);
              registrar.register(
                "Load rewarded", () => rewarded.LoadAd(createRequest(directedForChildren, "rewarded").Build(), adUnitId)
              );
              registrar.register("Rewarded ready?", () => rewarded.IsLoaded());
              registrar.register("Show rewarded", () => rewarded.Show());
            };
          return createData(new FactoryData(cfg));
        },
        setupBanners: (data, type) => {
          // Creates one BannerView per setup call, with size and position derived from the banner
          // type.
          var id = data.cfg.bannerId;
          var bannerSize = getBannerSize(type);
          var bannerPosition = getBannerPosition(type);
          var view = new BannerView(id, bannerSize, bannerPosition);
          // The banner helper receives load outcomes through this subject: Ad on load, Fail on
          // failure.
          var cacheResult = new Subject<CacheResult>();
          if (ObroVia.adNetworkLogging.value) registerBannerLogging(view);
          view.OnAdLoaded += (sender, args) => cacheResult.push(CacheResult.Ad);
          view.OnAdFailedToLoad += (sender, args) => cacheResult.push(CacheResult.Fail);
          // Hidden at once, so visibility is left to the show and hide functions given to
          // bannerFns.
          view.Hide();
          // No synchronous readiness check is provided, so availability is known only from
          // cacheResult.
          return bannerFns(
            NETWORK,
            () => view.LoadAd(createBannerRequest(data.cfg.childDirected).Build()),
            () => view.Show(),
            () => view.Hide(),
            cacheResult,
            F.none<CheckIfHasAdNow>()
          );
        },
        setupInterstitials: data => {
          var cacheResult = new Subject<IAdStatus<ShowInterstitialFn>>();

          // The load action builds a new InterstitialAd on each call, and every ad object is
          // destroyed after it closes or fails to load.
          var preloader = AdWaterfallInit.a(
            AdNetwork.AdMob,
            () => {
              var newAd = new InterstitialAd(data.cfg.interstitialId);
              newAd.OnAdLoaded += (sender, args) => {
                // The show callbacks are attached only when the ad is shown, so report is bound to
                // that particular show. The function reports success right after calling Show,
                // without waiting for the ad to open.
                cacheResult.push(AdStatus<ShowInterstitialFn>.GotAd.a(new ShowInterstitialFn(report => {
                  newAd.OnAdOpening += (o, eventArgs) => report(AdEvent.Shown);
                  newAd.OnAdClosed += (o, eventArgs) => {
                    report(AdEvent.Closed);
                    // The ad is destroyed once closed, so each ad object is shown at most once.
                    newAd.Destroy();
                  };
                  newAd.OnAdLeavingApplication += (o, eventArgs) => report(AdEvent.Clicked);
                  newAd.Show();
                  return AdShowResult.success;
                })));
              };
              // On failure the object is destroyed, and the next preload builds a new one.
              newAd.OnAdFailedToLoad += (sender, args) => {
                cacheResult.push(AdStatus<ShowInterstitialFn>.Failure.generalInstance);
                newAd.Destroy();
              };
              if (ObroVia.adNetworkLogging.value) registerInterstitialLogging(newAd);
              newAd.LoadAd(createRequest(data.cfg.childDirected, "interstitial").Build());
            },
            cacheResult
          );
          return new InterstitialFns(preloader);
        },
        setupRewarded: data => {
          // The same singleton that the console commands use; its load results reach the helper
          // through cacheResult.
          var instance = RewardBasedVideoAd.Instance;
          var adUnitId = data.cfg.rewardedId;
          if (ObroVia.adNetworkLogging.value) registerRewardedLogging(instance);
          var cacheResult = new Subject<CacheResult>();
          instance.OnAdLoaded += (o, args) => cacheResult.push(CacheResult.Ad);
          instance.OnAdFailedToLoad += (o, args) => cacheResult.push(CacheResult.Fail);
          return rewardedFns(AdNetwork.AdMob,
            () => instance.LoadAd(createRequest(data.cfg.childDirected, "rewarded").Build(), adUnitId),
            () => Future<bool>.async((p, f) => {
              // Handlers are attached before Show so no event is missed. A reward resolves the
              // future to true, while closing or leaving the app resolves it to false.
              EventHandler<Reward> onRewarded = (o, reward) => p.complete(true);
              EventHandler<EventArgs> onClosed = (o, args) => p.complete(false);
              instance.OnAdRewarded += onRewarded;
              instance.OnAdClosed += onClosed;
              instance.OnAdLeavingApplication += onClosed;
              // Detaching on completion keeps handlers from one show from touching the promise of
              // a later show.
              f.onComplete(_ => {
                instance.OnAdRewarded -= onRewarded;
                instance.OnAdClosed -= onClosed;
                instance.OnAdLeavingApplication -= onClosed;
              });
              instance.Show();
            }),
            cacheResult,
            Option<CheckIfHasAdNow>.None
          );
        }
      );

    /// <summary>
    /// Carries the AdMob config from the initializer to each setup function.
    /// </summary>
    struct FactoryData {
      public readonly AdmobCfg cfg;

      public FactoryData(AdmobCfg cfg) {
        this.cfg = cfg;
      }
    }

    /// <summary>
    /// Failure logs include the SDK's error message; the other events log only their name through
    /// logAdMob.
    /// </summary>
    static void registerBannerLogging(BannerView bannerView) {
      bannerView.OnAdFailedToLoad += (sender, args) => log(NETWORK, "BannerView.OnAdFailedToLoad", args.Message);
      bannerView.OnAdClosed += logAdMob("BannerView.OnAdClosed");
      bannerView.OnAdLeavingApplication += logAdMob("BannerView.OnAdLeavingApplication");
      bannerView.OnAdLoaded += logAdMob("BannerView.OnAdLoaded");
      bannerView.OnAdOpening += logAdMob("BannerView.OnAdOpening");
    }

    static void registerInterstitialLogging(InterstitialAd interstitialAd) {
      interstitialAd.OnAdFailedToLoad += (sender, args) => log(NETWORK, "InterstitialAd.OnAdFailedToLoad", args.Message);
      interstitialAd.OnAdClosed += logAdMob("InterstitialAd.OnAdClosed");
      interstitialAd.OnAdLeavingApplication += logAdMob("InterstitialAd.OnAdLeavingApplication");
      interstitialAd.OnAdLoaded += logAdMob("InterstitialAd.OnAdLoaded");
      interstitialAd.OnAdOpening += logAdMob("InterstitialAd.OnAdOpening");
    }

    static void registerRewardedLogging(RewardBasedVideoAd rewardedAd) {
      rewardedAd.OnAdFailedToLoad += (sender, args) => log(NETWORK, "RewardBasedVideoAd.OnAdFailedToLoad", args.Message);
      rewardedAd.OnAdClosed += logAdMob("RewardBasedVideoAd.OnAdClosed");
      rewardedAd.OnAdLeavingApplication += logAdMob("RewardBasedVideoAd.OnAdLeavingApplication");
      rewardedAd.OnAdLoaded += logAdMob("RewardBasedVideoAd.OnAdLoaded");
      // The reward log includes the reward's Type string.
      rewardedAd.OnAdRewarded += (sender, reward) => log(NETWORK, "RewardBasedVideoAd.OnAdRewarded", reward.Type);
    }

    /// <summary>
    /// Returns a handler that ignores its arguments and logs the given event name under the AdMob
    /// network.
    /// </summary>
    static EventHandler<EventArgs> logAdMob(string prefix) => (sender, args) => log0(NETWORK, prefix);

    /// <summary>
    /// Shorthand for createRequest that labels the debug log as "banner".
    /// </summary>
    static AdRequest.Builder createBannerRequest(Option<bool> isChildDirected) => 
      createRequest(isChildDirected, "banner");

    /// <summary>
    /// With None no child-directed tag is set, leaving the SDK default. The type string is used
    /// only in the debug log message.
    /// </summary>
    static AdRequest.Builder createRequest(Option<bool> childDirectedOpt, string type) {
      var request = new AdRequest.Builder();
      foreach (var childDirected in childDirectedOpt) {
        // The isDebug check avoids building the interpolated string when debug logging is off.
        if (Log.d.isDebug()) Log.d.debug($"AdMob {type} TagForChildDirectedTreatment: " + childDirected);
        #pragma warning disable 618
        // Warning 618 is C#'s obsolete-member warning; it is suppressed only around this call.
        request.TagForChildDirectedTreatment(childDirected);
        #pragma warning restore 618
      }
      // Both fixed test device ids are added to every request built here, whatever the ad type.
      request.AddTestDevice("83D6DC62E9E4D8931730DCBB824894F9");
      request.AddTestDevice("1052F3CFB32E5B7575AA04B1425B6D56");
      return request;
    }

    /// <summary>
    /// Top gives Leaderboard on tablets and Banner elsewhere, while Bottom always gives
    /// SmartBanner. Any other type throws IllegalStateException, which reaches setupBanners before
    /// a view is created.
    /// </summary>
    static AdSize getBannerSize(BannerCfg.Type type) {
      if (type == BannerCfg.Type.Top) return isTablet ? AdSize.Leaderboard : AdSize.Banner;
      else if (type == BannerCfg.Type.Bottom) return AdSize.SmartBanner;
      else throw new IllegalStateException("Unknown banner type: " + type);
    }
    /// <summary>
    /// Maps Top and Bottom straight to SDK positions and throws on any other type, matching
    /// getBannerSize.
    /// </summary>
    static AdPosition getBannerPosition(BannerCfg.Type type) {
      if (type == BannerCfg.Type.Top) return AdPosition.Top;
      else if (type == BannerCfg.Type.Bottom) return AdPosition.Bottom;
      else throw new IllegalStateException("Unknown banner type: " + type);
    }
  }
}
