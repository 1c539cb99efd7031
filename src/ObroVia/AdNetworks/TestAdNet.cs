/*
 * Builds the provider factory for the test network, which talks to no ad SDK. Caching reports an
 * ad after a fixed delay, showing an interstitial does nothing, and a rewarded show asks the
 * developer whether the ad was watched. The network is offered on every platform when Log.d
 * reports debug, and on none otherwise.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.devel_utils;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class TestAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.TestNetwork;
    
    public static AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<Unit>(
        NETWORK, Log.d.isDebug() ? RuntimePlatform2.all : new RuntimePlatform[] { }, 
        config => createData(F.unit),
        null,
        _ => {
          // Each builder creates its own subject, so interstitial and rewarded cache results never
          // mix. Every cache call pushes Ad into it after a delay of 5 on the Unity time scale.
          var cacheResult = new Subject<CacheResult>();

          return interstitialFns(
            NETWORK, 
            cache: () => ASync.WithDelay(5, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity),
            show: report => {}, 
            cacheResult: cacheResult,
            checkIfHasAdNow: F.none<CheckIfHasAdNow>()
          );
        },
        _ => {
          var cacheResult = new Subject<CacheResult>();

          return rewardedFns(
            NETWORK, 
            cache: () => ASync.WithDelay(5, () => cacheResult.push(CacheResult.Ad), null, TimeScale.Unity), 
            () => Future.successful(
              DevelQuestion.askDeveloper(
                "Incentivized", false, "Was incentivized watched?", "Watched", "Skipped"
              )
            ), 
            cacheResult: cacheResult,
            checkIfHasAdNow: F.none<CheckIfHasAdNow>()
          );
        },
        setupOfferwall: null
      )
    ;
  }
}
