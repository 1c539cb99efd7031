/*
 * Registers Kidoz as an Android-only ad network provider through one static factory. The init
 * lambda prepares the SDK, optionally logs every SDK event, starts the SDK with the configured
 * credentials and adds debug console actions. The later lambdas build banner, interstitial,
 * rewarded and offerwall function sets. Each one turns the SDK's static events into CacheResult
 * pushes or completion signals for the shared helpers. Integer status codes from SDK calls go
 * through checkStatus, where only zero counts as success.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using KidozSDK;
using KIDOZNativeInterface;
using UnityEngine;
using static com.beltelor.LORVARELLib.Logger.Log;

namespace com.beltelor.ObroVia.AdNetworks {
  class KidozAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Kidoz;

    /// <summary>
    /// The arguments are, in order, the init lambda, banner creation, interstitial creation,
    /// rewarded creation and offerwall creation, judging by what each one returns.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new[] {RuntimePlatform.Android},
      initData => {
        // Add additional functionality to Kidoz SDK
        Kidoz.lorvarelAdditions();
        KIDOZNoOpInterface.lorvarelAdditions();
        Kidoz.lorvarelPanelTypeModified();

        var cfg = initData.cfg;
        var kCfg = cfg.kidoz;

        // The flag is read once during init, so turning logging on later attaches no loggers.
        if (ObroVia.adNetworkLogging.value) {
          // Attach loggers
          Kidoz.viewOpened += logger<string>(NETWORK, "viewOpened");
          Kidoz.viewClosed += logger<string>(NETWORK, "viewClosed");
          Kidoz.feedReady += logger<string>(NETWORK, "feedReady");
          Kidoz.panelExpand += logger<string>(NETWORK, "panelExpand");
          Kidoz.panelCollapse += logger<string>(NETWORK, "panelCollapse");
          Kidoz.panelReady += logger<string>(NETWORK, "panelReady");
          Kidoz.bannerReady += logger<string>(NETWORK, "bannerReady");
          Kidoz.bannerClose += logger<string>(NETWORK, "bannerClose");
          Kidoz.bannerError += logger<string>(NETWORK, "bannerError");
          Kidoz.bannerContentLoaded += logger<string>(NETWORK, "bannerContentLoaded");
          Kidoz.bannerContentLoadFailed += logger<string>(NETWORK, "bannerContentLoadFailed");
          Kidoz.interstitialOpen += logger<string>(NETWORK, "interstitialOpen");
          Kidoz.interstitialReady += logger<string>(NETWORK, "interstitialReady");
          Kidoz.interstitialClose += logger<string>(NETWORK, "interstitialClose");
          Kidoz.interstitialOnLoadFail += logger<string>(NETWORK, "interstitialOnLoadFail");
          Kidoz.playerOpen += logger<string>(NETWORK, "playerOpen");
          Kidoz.playerClose += logger<string>(NETWORK, "playerClose");
          Kidoz.onRewardedDone += logger<string>(NETWORK, "onRewardedDone");
          Kidoz.onRewardedVideoStarted += logger<string>(NETWORK, "onRewardedVideoStarted");
          Kidoz.videoUnitReady += logger<string>(NETWORK, "videoUnitReady");
          Kidoz.videoUnitOpen += logger<string>(NETWORK, "videoUnitOpen");
          Kidoz.videoUnitClose += logger<string>(NETWORK, "videoUnitClose");
          Kidoz.flexiViewHide += logger<string>(NETWORK, "flexiViewHide");
          Kidoz.flexiViewReady += logger<string>(NETWORK, "flexiViewReady");
          Kidoz.flexiViewShow += logger<string>(NETWORK, "flexiViewShow");

          if (d.isDebug()) d.debug("Kidoz offerwall created");
        }

        Kidoz.init(kCfg.publisherID, kCfg.securityToken);
        // This handler runs on every onShow of the console, so the registrar is filled again each
        // time the console opens.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(NETWORK.ToString());
          registrar.register("Show Feed View", Kidoz.showFeedView);
          // Registers one action for every combination of panel type and handle position. For
          // example, two types and two positions give four entries.
          foreach (var panelType in EnumUtils.GetValues<Kidoz.PANEL_TYPE>()) 
          foreach (var handlePosition in EnumUtils.GetValues<Kidoz.HANDLE_POSITION>()) 
            registrar.register(
              $"Add panel [{panelType}, {handlePosition}]", 
              () => Kidoz.addPanelToView(panelType, handlePosition)
            );
          foreach (var show in DConsole.bools)
            registrar.register($"Panel visibility={show}", () => Kidoz.changePanelVisibility(show));
          registrar.register("Expand panel view", Kidoz.expandPanelView);
          registrar.register("Collapse panel view", Kidoz.collapsePanelView);
          // The positions are materialized once because they are enumerated twice below.
          var bannerPositions = EnumUtils.GetValues<Kidoz.BANNER_POSITION>().ToImmutableList();
          foreach (var bp in bannerPositions)
            registrar.register($"Load banner ({bp})", () => Kidoz.loadBanner(false, bp));
          foreach (var bp in bannerPositions) 
            registrar.register($"Load banner autoshow ({bp})", () => Kidoz.loadBanner(true, bp));
          registrar.register("Show banner", () => showBannerOnUI());
          registrar.register("Hide banner", () => hideBannerOnUI());
          registrar.register("Interstitial loaded?", Kidoz.getIsInterstitialLoaded);
          registrar.register("Load Interstitial", () => Kidoz.loadInterstitialAd(false));
          registrar.register("Show Interstitial", Kidoz.showInterstitial);
          registrar.register("Rewarded loaded?", Kidoz.getIsRewardedLoaded);
          registrar.register("Load Rewarded", () => Kidoz.loadRewardedAd(false));
          registrar.register("Show Rewarded", Kidoz.showRewarded);
        };

        return createData(new FactoryData(kCfg));
      },
      new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns((data, type) => {
        // Every banner type other than Bottom maps to TOP.
        Kidoz.BANNER_POSITION kidozPos = type == BannerCfg.Type.Bottom 
          ? Kidoz.BANNER_POSITION.BOTTOM 
          : Kidoz.BANNER_POSITION.TOP;
        // These handlers go on the SDK's static events and are never removed. A banner has no
        // immediate "has ad" check, hence F.none.
        var cacheResult = new Subject<CacheResult>();
        Kidoz.bannerReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.bannerError += _ => cacheResult.push(CacheResult.Fail);
        return bannerFns(
          NETWORK, () => Kidoz.loadBanner(false, kidozPos),
          () => showBannerOnUI(), () => hideBannerOnUI(),
          cacheResult, F.none<CheckIfHasAdNow>()
        );
      }),
      data => {
        // Load outcomes map to three results: ready is Ad, load failure is Fail, and no offers is
        // NoFill.
        var cacheResult = new Subject<CacheResult>();
        Kidoz.interstitialReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.interstitialOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
        Kidoz.interstitialOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);
        // Open and close events are forwarded to the report that was subscribed for the current
        // show.
        var events = new SingleSubscriberAdEventListeners();
        Kidoz.interstitialOpen += _ => events.shown();
        Kidoz.interstitialClose += _ => events.closed();

        return interstitialFns(
          AdNetwork.Kidoz, () => checkStatus("load interstitial", Kidoz.loadInterstitialAd(false)),
          report => {
            // The subscription comes before the show call so that the open and close events caused
            // by the show reach this report.
            events.subscribe(report);
            checkStatus("show interstitial", Kidoz.showInterstitial());
          },
          cacheResult,
          F.some(new CheckIfHasAdNow(Kidoz.getIsInterstitialLoaded))
        );
      },
      data => {
        var cacheResult = new Subject<CacheResult>();
        Kidoz.rewardedReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.rewardedOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
        Kidoz.rewardedOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);
        return rewardedFns(
          AdNetwork.Kidoz, () => checkStatus("load rewarded", Kidoz.loadRewardedAd(false)),
          () => Future<bool>.async(
            (Promise<bool> p, Future<bool> f) => {
              // tryComplete lets only the first signal decide the result. For example, if
              // onRewardedDone fires and then rewardedClose fires, the future stays true. A close
              // with no done event gives false.
              Action<string> onDone = _ => p.tryComplete(true);
              Action<string> onFail = _ => p.tryComplete(false);

              Kidoz.rewardedClose += onFail;
              Kidoz.onRewardedDone += onDone;
              // Once the future completes, both handlers are detached, so a later rewarded show
              // cannot complete this promise or pile up listeners.
              f.onComplete(
                // need to disable event listeners
                _ => {
                  Kidoz.rewardedClose -= onFail;
                  Kidoz.onRewardedDone -= onDone;
                }
              );

              // A non-zero show status completes the future with false right away, and that also
              // triggers the handler removal above.
              if (!checkStatus("show rewarded", Kidoz.showRewarded())) p.tryComplete(false);
            }
          ), cacheResult, F.some(new CheckIfHasAdNow(Kidoz.getIsRewardedLoaded))
        );
      },
      (data, report) => {
        // Start is reported immediately and Done is reported on each panelReady event.
        var sdkCfg = data.cfg.sdkButton;
        report(NETWORK, AdFetchReportState.Start);
        Kidoz.panelReady += _ => report(NETWORK, AdFetchReportState.Done);

        // The panel is added to the view only when strict is first read, and its status code is
        // kept for later calls.
        var view = F.lazy(() => {
          if (ObroVia.adNetworkLogging.value) {
            log(NETWORK, "Panel inited", $"type: {sdkCfg.panelType}, pos: {sdkCfg.handlePosition}");
          }
          return Kidoz.addPanelToView(sdkCfg.panelType, sdkCfg.handlePosition);
        });

        // The visibility wish starts false. It is applied to the panel only through subscriptions
        // that are made when panelReady fires. Each panelReady adds another subscription, and none
        // of them is ever disposed.
        var showPanel = RxRef.a(false);
        Kidoz.panelReady += _ =>
          showPanel.subscribe(NeverDisposeDisposableTracker.instance, show => setSdkButtonState(view, show));

        return new LorvarelOfferwall(
          new SdkHandledOfferwallFns(
            NETWORK,
            () => {
              // Reading strict makes sure the panel exists before visibility is requested.
              view.strict.forSideEffects();
              showPanel.value = true;
            },
            () => {
              view.strict.forSideEffects();
              // The panel is collapsed first and then marked hidden.
              Kidoz.collapsePanelView();
              showPanel.value = false;
            }
          ), data.cfg.moreExpensiveThanBanner
        );
      }
    );

    /// <summary>
    /// Logs the operation name and status for any non-zero status. Returns true only when the
    /// status is zero.
    /// </summary>
    private static bool checkStatus(string name, int status) {
      if (status != 0) {
        d.error($"Kidoz {name} returned status {status}");
        return false;
      }
      else return true;
    }

    /// <summary>
    /// Reading view.strict here may be the call that adds the panel. If adding it returned a
    /// non-zero status, the visibility change is skipped.
    /// </summary>
    private static void setSdkButtonState(LazyVal<int> view, bool visible) {
      if (!checkStatus("panel init", view.strict)) return;
      var status = Kidoz.changePanelVisibility(visible);
      if (status != 0) d.error($"Error while setting kidoz panel visibility to {visible}: {status}");
    }

    /// <summary>
    /// Banner show and hide calls are posted to the Android UI thread instead of running on the
    /// caller's thread.
    /// </summary>
    private static void showBannerOnUI() => AndroidActivity.runOnUI(Kidoz.showBanner);
    private static void hideBannerOnUI() => AndroidActivity.runOnUI(Kidoz.hideBanner);
    
    /// <summary>
    /// Carries the Kidoz config from init to each creation lambda, which reads it as data.cfg.
    /// </summary>
    private struct FactoryData {
      public readonly KidozCfg cfg;

      public FactoryData(KidozCfg cfg) {
        this.cfg = cfg;
      }
    }
  }
}
