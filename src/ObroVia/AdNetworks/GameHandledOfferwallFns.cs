/*
 * Holds a network's offerwall readiness flag and a show action wrapped so that any exception it
 * throws is logged instead of propagating to the caller.
 */
using System;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  public class GameHandledOfferwallFns {
    public readonly AdNetwork network;
    public readonly IRxVal<bool> isReady;
    public readonly Action show;

    public GameHandledOfferwallFns(AdNetwork network, IRxVal<bool> isReady, Action show) {
      this.network = network;
      this.isReady = isReady;
      this.show = () => {
        try { show(); }
        catch(Exception e) {
          Log.d.error($"Error while showing game handled offerwall {network}", e);
        }
      };
    }
  }
}
