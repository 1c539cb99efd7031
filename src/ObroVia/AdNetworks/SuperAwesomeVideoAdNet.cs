/*
 * Builds an Android factory that exposes only an interstitial slot, backed by a SuperAwesome video
 * ad and reusing SuperAwesomeAdNet.FactoryData. Init just packs config, test mode and the ads
 * tracker, with no debug console commands.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using tv.superawesome.sdk.publisher;
using UnityEngine;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;

namespace com.beltelor.ObroVia.AdNetworks {
  class SuperAwesomeVideoAdNet : SuperAwesomeHelpers {
    public static AdNetworkProvider.IFactory factory(AdNetwork NETWORK, System.Fn<LORVARELConfig, SuperAwesomeCfg> getCfg) =>
      new AdNetworkProvider.Factory<SuperAwesomeAdNet.FactoryData>(
        NETWORK,
        new[] { RuntimePlatform.Android },
        _ => createData(
          new SuperAwesomeAdNet.FactoryData(
            getCfg(_.cfg), ObroVia.adNetworkTestMode.value, _.deps.adsTracker
          )
        ),
        setupInterstitials: data => {
          var cfg = data.cfg;
          // The interstitial is an SAVideo using interstitialVideoId, not an SAInterstitial.
          var interstitial = new SAVideo(
            NETWORK, cfg.interstitialVideoId, cfg.isParentalGateEnabled, data.testModeEnabled, "Video", data.tracker
          );
            var cacheResult = createCacheResultObs(interstitial.events);
          var single = createSingleSubscriberAdEventListeners(interstitial, data.tracker);
          return interstitialFns(
            NETWORK, interstitial.load,
            (ReportAdEvents report) => {
              // Subscribing the reporter before play keeps early playback events from being
              // missed.
              single.subscribe(report);
              interstitial.play();
            },
            cacheResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(interstitial.hasAvailable)
          );
        }
      );
  }
}
