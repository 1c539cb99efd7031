/*
 * Connects Unity Ads to the ad provider framework on Android and iOS. Init starts the SDK with the
 * configured game id, adds debug console entries for both placements, and passes the config on as
 * FactoryData. The interstitial and rewarded builders read their placement ids from that config.
 * Neither builder can trigger loading, so cache does nothing, and cache results come from polling
 * each placement's state every 5 units and mapping each change to a CacheResult. A rewarded show
 * resolves to true only when the SDK reports the ad finished.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Advertisement = UnityEngine.Advertisements.Advertisement;
using PlacementState = UnityEngine.Advertisements.PlacementState;
using ShowOptions = UnityEngine.Advertisements.ShowOptions;
using ShowResult = UnityEngine.Advertisements.ShowResult;

namespace com.beltelor.ObroVia.AdNetworks {
  class UnityAdsAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.UnityAds;
    
    /// <summary>
    /// Shared by the interstitial provider and the debug console's Show Interstitial command. Its
    /// callback only logs the result.
    /// </summary>
    static readonly ShowOptions interstitialShowOptions = new ShowOptions {
      resultCallback = result => log(NETWORK, "Interstitial Result", result),
    };

    /// <summary>
    /// Turns a polled placement state into a stream of cache results. Polling starts as soon as
    /// this is called, whether or not anything subscribes, and the tick callback returns true every
    /// time.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> initStateChecker(
      Fn<PlacementState> checkState, string type
    ) {
      var adState = new Subject<PlacementState>();
      // changedValues forwards a state only when it differs from the previous one, so repeated
      // polls of the same state emit nothing. collect drops states that map to None. Example:
      // polls of Waiting, Waiting, Ready emit a single Ad.
      var result = adState.changedValues().collect(
        state => {
          
          // Logs only state changes, and only while ad network logging is switched on.
          if (ObroVia.adNetworkLogging.value) log(NETWORK, $"{type} state changed", state);

          switch (state) {
            case PlacementState.Ready: return CacheResult.Ad.some();
            case PlacementState.NotAvailable:
            case PlacementState.Disabled: return CacheResult.Fail.some();
            // Waiting means no decision yet, so nothing is emitted.
            case PlacementState.Waiting: return Option<CacheResult>.None;
            case PlacementState.NoFill: return CacheResult.NoFill.some();
            // Any state this switch does not know throws inside the observable pipeline.
            default: throw new ArgumentOutOfRangeException(nameof(state), state, null);
          }
        }
      );
      ASync.EveryXSeconds(5, () => {
        adState.push(checkState());
        return true;
      });

      return result;
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer },
        initData => {
          var cfg = initData.cfg;

          var unityAdsCfg = cfg.unityAds;

          // The false argument is the SDK's test-mode flag, so the SDK is not started in test
          // mode.
          Advertisement.Initialize(unityAdsCfg.gameId, false);
          // The handler is added once at init and runs each time the console opens. Each time, it
          // registers the entries under a registrar named after the network.
          DConsole.instance.onShow += dc => {
            var dcReg = dc.registrarFor(AdNetwork.UnityAds.ToString());
            dcReg.register(
              "Interstitial Ready?", 
              () => Advertisement.IsReady(unityAdsCfg.zoneId)
            );
            dcReg.register(
              "Interstitial state", 
              () => Advertisement.GetPlacementState(unityAdsCfg.zoneId)
            );
            dcReg.register(
              "Show Interstitial", 
              () => Advertisement.Show(unityAdsCfg.zoneId, interstitialShowOptions)
            );
            dcReg.register(
              "Incentivized Ready?", 
              () => Advertisement.IsReady(unityAdsCfg.incZoneId)
            );
            dcReg.register(
              "Incentivized state", 
              () => Advertisement.GetPlacementState(unityAdsCfg.incZoneId)
            );
            dcReg.register(
              "Show Incentivized", 
              () => Advertisement.Show(unityAdsCfg.incZoneId, new ShowOptions {
                resultCallback = result => log(NETWORK, "Incentivized result", result)
              })
            );
          };

          // Only the Unity Ads part of the config is passed on.
          return createData(new FactoryData(unityAdsCfg));
        },
        null,
        data => {
          var cfg = data.cfg;

          return interstitialFns(
            NETWORK,
            cache: // we don't have a way to get network callback on presentation
              () => {},
            show: _ => Advertisement.Show(cfg.zoneId, interstitialShowOptions),
            cacheResult: initStateChecker(
              () => Advertisement.GetPlacementState(cfg.zoneId), "interstitial"
            ),
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.zoneId))
          );
        },
        data => {
          var cfg = data.cfg;
          
          return rewardedFns(
            NETWORK,
            cache: // we don't have a way to get network callback on presentation
              () => {},
            () => Future<bool>.async(p => {
              Advertisement.Show(cfg.incZoneId, new ShowOptions {
                resultCallback = result => {
                  log(NETWORK, "Incentivized result", result);
                  p.tryComplete(result == ShowResult.Finished);
                }
              });
            }),
            cacheResult: initStateChecker(
              () => Advertisement.GetPlacementState(cfg.incZoneId), "incentivized"
            ),
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(() => Advertisement.IsReady(cfg.incZoneId))
          );
        }
      )
    ;

    /// <summary>
    /// Wraps the Unity Ads config and gives it value equality based only on cfg.
    /// </summary>
    readonly struct FactoryData : IEquatable<FactoryData>
    {
      public readonly UnityAdsCfg cfg;

      public FactoryData(UnityAdsCfg cfg)
      {
        this.cfg = cfg;
      }

      public override string ToString() => $"FactoryData(cfg: {cfg})";

      public override int GetHashCode()
      {
        unchecked
        {
          var result = 0;
          // Because result starts at 0, the multiply has no effect and the hash equals cfg's own
          // hash code.
          result = (result * 397) ^ cfg.GetHashCode();
          return result;
        }
      }

      public bool Equals(FactoryData other) => cfg.Equals(other.cfg);

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj)) return false;
        // A boxed FactoryData compares by cfg, and an object of any other type is unequal.
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }
  }
}
