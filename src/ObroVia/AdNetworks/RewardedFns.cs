/*
 * Rebuilds a rewarded waterfall init with guarded fetch and show: fetch exceptions are logged, and
 * show exceptions are logged and become a failure result.
 */
using System;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  public class RewardedFns {
    public readonly AdWaterfallInit<ShowRewardedFn> init;

    public RewardedFns(AdWaterfallInit<ShowRewardedFn> init) {
      this.init = new AdWaterfallInit<ShowRewardedFn>(init.network, () => {
        try { init.startFetch(); }
        catch(Exception e) { Log.d.error($"Error while fetching {init.network} incentivized", e); }
      }, init.adStatusChanged.map(adStatus => adStatus.mapGotAd(wrapFn)));
    }

    ShowRewardedFn wrapFn(ShowRewardedFn fn) =>
      () => {
        try { return fn(); }
        catch(Exception e) {
          Log.d.error($"Error while showing {init.network} incentivized", e);
          // A new failure is built here because the shared AdShowResult.failException is typed for
          // Unit, while this show returns Future<bool>.
          return new AdShowResult<Future<bool>>(AdShowFailure.FailException);
        }
      };
  }
}
