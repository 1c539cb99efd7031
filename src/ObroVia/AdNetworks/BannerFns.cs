/*
 * Wraps a banner waterfall init so fetch, show and hide never throw: exceptions are logged and,
 * for show, turned into a failException result. The constructor rebuilds the init with a guarded
 * fetch and maps each status change's show/hide pair through wrapFns.
 */
using System;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  public struct BannerShowHideFns {
    public readonly Fn<AdShowResult<Unit>> show;
    public readonly Action hide;

    public BannerShowHideFns(Fn<AdShowResult<Unit>> show, Action hide) {
      this.show = show;
      this.hide = hide;
    }
  }

  public class BannerFns {
    public readonly AdWaterfallInit<BannerShowHideFns> init;

    public BannerFns(AdWaterfallInit<BannerShowHideFns> init) {
      // The lambda captures the incoming init parameter, not the field, so the guarded fetch calls
      // the original startFetch.
      this.init = new AdWaterfallInit<BannerShowHideFns>(init.network, () => {
        try { init.startFetch(); }
        catch(Exception e) { Log.d.error($"Error while fetching {init.network} banner", e); }
      }, init.adStatusChanged.map(adStatus => adStatus.mapGotAd(wrapFns)));
    }

    BannerShowHideFns wrapFns(BannerShowHideFns fns) =>
      new BannerShowHideFns(wrapShowFn(fns.show), wrapFn(fns.hide));

    Fn<AdShowResult<Unit>> wrapShowFn(Fn<AdShowResult<Unit>> fn) => () => {
      try { return fn(); }
      catch (Exception e) {
        Log.d.error($"Error while showing {init.network} banner", e);
        return AdShowResult.failException;
      }
    };

    /// <summary>
    /// Hide has no result, so a thrown exception is only logged.
    /// </summary>
    Action wrapFn(Action fn) => () => {
      try { fn(); }
      catch(Exception e) { Log.d.error($"Error while hiding {init.network} banner", e); }
    };
  }
}
