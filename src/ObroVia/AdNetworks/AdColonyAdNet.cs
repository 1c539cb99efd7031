/*
 * Registers AdColony as an Android ad network with the ad factory. The init step configures the
 * SDK with an app id and two zone ids and can attach logging handlers. It also tracks the latest
 * loaded ad per zone for the debug console, then wraps the config in FactoryData. The interstitial
 * and rewarded steps each build a waterfall from that data. The waterfall turns SDK request,
 * expiry and failure events, filtered by zone id, into an ad status stream. All callbacks are
 * static SDK events, so each handler added here stays attached for the life of the app.
 */
using System;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.AdNetworks {
  class AdColonyAdNet : AdNetworkProviderHelpers {
    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.AdColony, new[] {RuntimePlatform.Android},
        initData => {
          var cfg = initData.cfg.adColony;
          // The SDK's logging switch is the inverse of the ObroVia flag, so one setting controls
          // both the SDK's own logs and the handlers below.
          var options = new AdColony.AppOptions { DisableLogging = !ObroVia.adNetworkLogging.value };
          AdColony.Ads.Configure(cfg.appId, options, cfg.interstitialZoneId, cfg.rewardedZoneId);

          if (ObroVia.adNetworkLogging.value) {
            AdColony.Ads.OnRewardGranted +=
              (zoneId, success, name, amount) => log(
                AdNetwork.AdColony, nameof(AdColony.Ads.OnRewardGranted),
                $"[{nameof(zoneId)}={zoneId}, {nameof(success)}={success}]"
              );
            // Any zone id other than the rewarded one is labelled Interstitial; the label is used
            // only in log text.
            string zoneIdToName(string zoneId) => zoneId == cfg.rewardedZoneId ? "Rewarded" : "Interstitial";
            string adToShortStr(AdColony.InterstitialAd ad) => $"[{zoneIdToName(ad.ZoneId)}, " +
              $"{nameof(ad.Id)}={ad.Id}, {nameof(ad.ZoneId)}={ad.ZoneId}, {nameof(ad.Expired)}={ad.Expired}]";
            AdColony.Ads.OnRequestInterstitial += ad => log(
              AdNetwork.AdColony, nameof(AdColony.Ads.OnRequestInterstitial),
              adToShortStr(ad)
            );
            AdColony.Ads.OnRequestInterstitialFailedWithZone += zoneId => log(
              AdNetwork.AdColony, nameof(AdColony.Ads.OnRequestInterstitialFailedWithZone),
              $"[{zoneIdToName(zoneId)}, {nameof(zoneId)}={zoneId}]"
            );
            AdColony.Ads.OnCustomMessageReceived +=
              (type, message) => log(
                AdNetwork.AdColony, nameof(AdColony.Ads.OnCustomMessageReceived),
                $"[{nameof(type)}={type}, {nameof(message)}={message}]"
              );
            AdColony.Ads.OnOpened += ad => log(
              AdNetwork.AdColony, nameof(AdColony.Ads.OnOpened), adToShortStr(ad)
            );
            AdColony.Ads.OnClosed += ad => log(
              AdNetwork.AdColony, nameof(AdColony.Ads.OnClosed), adToShortStr(ad)
            );
          }

          // Hold the latest ad per zone for the debug console; the closures below capture these
          // locals, and SDK request events overwrite them.
          var interstitialAdOpt = Option<AdColony.InterstitialAd>.None;
          var rewardedAdOpt     = Option<AdColony.InterstitialAd>.None;
          Action<string, Option<AdColony.InterstitialAd>> assignAd = 
            (zoneId, adOpt) => {
              // Only the interstitial zone id is matched; every other zone id, not just the
              // rewarded one, writes rewardedAdOpt.
              if (zoneId == cfg.interstitialZoneId) interstitialAdOpt = adOpt;
              else                                  rewardedAdOpt     = adOpt;
            };
          AdColony.Ads.OnRequestInterstitial += 
            ad => assignAd(ad.ZoneId, F.some(ad));
          AdColony.Ads.OnRequestInterstitialFailedWithZone += 
            zoneId => assignAd(zoneId, Option<AdColony.InterstitialAd>.None);
          // Registrations run each time the console is shown, and the lambdas read the options
          // when invoked, so the console reflects the current state.
          DConsole.instance.onShow += console => {
            DConsoleRegistrar reg = console.registrarFor(AdNetwork.AdColony.ToString());
            {
              reg.register("Interstitial zoneId", 
                new Fn<string>(() => cfg.interstitialZoneId)
              );
              reg.register("Has interstitial?", 
                new Fn<bool>(() => interstitialAdOpt.isSome)
              );
              // Iterating the Option runs the body only when an ad is present; showing does not
              // clear it, only a later request event replaces it.
              reg.register("Show interstitial",
                () => { foreach (var ad in interstitialAdOpt) AdColony.Ads.ShowAd(ad); }
              );
              reg.register("Load interstitial", 
                () => AdColony.Ads.RequestInterstitialAd(cfg.interstitialZoneId)
              );
            }
            {
              reg.register("Rewarded zoneId", 
                new Fn<string>(() => cfg.rewardedZoneId)
              );
              reg.register("Has rewarded?",   
                new Fn<bool>(() => rewardedAdOpt.isSome)
              );
              reg.register("Show rewarded",
                () => { foreach (var ad in rewardedAdOpt) AdColony.Ads.ShowAd(ad); }
              );
              // Rewarded ads are loaded through the same interstitial request call, selected
              // purely by the rewarded zone id.
              reg.register("Load rewarded",  
                () => AdColony.Ads.RequestInterstitialAd(cfg.rewardedZoneId)
              );
            }
          };

          var data = new FactoryData(cfg);
          return createData(data);
        },
        null,
        (FactoryData data) => {
          var interstitialZoneId = data.cfg.interstitialZoneId;
          // Shown and closed events are forwarded only for the interstitial zone, so opening a
          // rewarded ad does not report through these listeners.
          var events = new SingleSubscriberAdEventListeners();
          AdColony.Ads.OnOpened += ad => { if (ad.ZoneId == interstitialZoneId) events.shown();  };
          AdColony.Ads.OnClosed += ad => { if (ad.ZoneId == interstitialZoneId) events.closed(); };

          var waterfallFn = formWaterfallFn(
            NETWORK: AdNetwork.AdColony,
            currentZoneId: interstitialZoneId,
            getShowFn: (AdColony.InterstitialAd ad) => new ShowInterstitialFn(report => {
              // The report is subscribed before ShowAd so it is in place when the SDK raises
              // OnOpened; the success result only means the show call was made.
              events.subscribe(report);
              AdColony.Ads.ShowAd(ad);
              return AdShowResult.success;
            })
          );
          return new InterstitialFns(waterfallFn);
        },
        (FactoryData data) => {
          var waterfallFn = formWaterfallFn(
            NETWORK: AdNetwork.AdColony,
            currentZoneId: data.cfg.rewardedZoneId,
            getShowFn: (AdColony.InterstitialAd ad) => new ShowRewardedFn(
              () => new AdShowResult<Future<bool>>(Future<bool>.async((p, f) => {
                // Completes the promise with the SDK's success flag; the zone id is not checked,
                // so any reward grant completes it.
                void rewardHandler(string zoneId, bool success, string name, int amount) 
                => p.complete(success);
                AdColony.Ads.OnRewardGranted += rewardHandler;
                // Detaches the handler once the future completes, so each show removes its own
                // reward listener after the result arrives.
                f.onComplete(_a => AdColony.Ads.OnRewardGranted -= rewardHandler);
                AdColony.Ads.ShowAd(ad);
              }))
            )
          );
          return new RewardedFns(waterfallFn);
        },
        null
      );

    /// <summary>
    /// Maps the SDK's request, expiry and failure events for one zone onto a status subject. A
    /// loaded ad becomes GotAd carrying the show function built by getShowFn. The returned init
    /// pairs the network with a loader that requests that zone. Each call adds new static handlers.
    /// </summary>
    static AdWaterfallInit<A> formWaterfallFn<A>(
      AdNetwork NETWORK, string currentZoneId, Fn<AdColony.InterstitialAd, A> getShowFn
    ) {
      var adStatusChanged = new Subject<IAdStatus<A>>();
      AdColony.Ads.OnRequestInterstitial += ad => {
        if (ad.ZoneId == currentZoneId)
          adStatusChanged.push(AdStatus<A>.GotAd.a(getShowFn(ad)));
      };
      AdColony.Ads.OnExpiring += ad => {
        if (ad.ZoneId == currentZoneId)
          adStatusChanged.push(AdStatus<A>.AdExpired.instance);
      };
      AdColony.Ads.OnRequestInterstitialFailedWithZone += zoneId => {
        if (zoneId == currentZoneId)
          adStatusChanged.push(AdStatus<A>.Failure.generalInstance);
      };
      return AdWaterfallInit.a(
        NETWORK, () => AdColony.Ads.RequestInterstitialAd(currentZoneId), adStatusChanged
      );
    }

    /// <summary>
    /// Carries only the AdColony config from the init step to the interstitial and rewarded steps.
    /// </summary>
    private struct FactoryData {
      public readonly AdColonyCfg cfg;
      public FactoryData(AdColonyCfg cfg) { this.cfg = cfg; }
    }

    public AdColonyAdNet() {}
  }
}
