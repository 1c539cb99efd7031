/*
 * Rebuilds an interstitial waterfall init so fetching and showing are guarded: fetch exceptions
 * are logged, and show exceptions are logged and returned as failException.
 */
using System;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InterstitialFns {
    public readonly AdWaterfallInit<ShowInterstitialFn> init;

    public InterstitialFns(AdWaterfallInit<ShowInterstitialFn> init) {
      this.init = new AdWaterfallInit<ShowInterstitialFn>(init.network, () => {
        try { init.startFetch(); }
        catch(Exception e) { Log.d.error($"Error while fetching {init.network} interstitial", e); }
      }, init.adStatusChanged.map(adStatus => adStatus.mapGotAd(wrapFn)));
    }

    /// <summary>
    /// Passes report through unchanged; results fn returns normally, including failures, come back
    /// as is.
    /// </summary>
    ShowInterstitialFn wrapFn(ShowInterstitialFn fn) =>
      report => {
        try { return fn(report); }
        catch(Exception e) {
          Log.d.error($"Error while showing {init.network} interstitial", e);
          return AdShowResult.failException;
        }
      };
  }
}
