using System;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.AdNetworks {
  /**
   * "SDK handled offerwall" (actually an incentivized ad) is a type of an ad where you have to
   * first tell the SDK that your app is has entered an ad playing state by calling `enable` method.
   *
   * Then you just leave the game until you get a reward, ad network will handle
   * the entire process - showing of the ad and giving out the reward.
   *
   * This might not work if the app is not minimized, support of it depends on the ad network.
   **/
  public class SdkHandledOfferwallFns {
    public readonly AdNetwork network;
    public readonly Action enable, disable;

    public SdkHandledOfferwallFns(AdNetwork network, Action enable, Action disable) {
      this.network = network;
      // A throwing SDK call is logged and dropped, so callers cannot tell whether enabling or
      // disabling took effect.
      this.enable = () => {
        try { enable(); }
        catch(Exception e) {
          Log.d.error($"Error while enabling SDK handled offerwall {network}", e);
        }
      };
      this.disable = () => {
        try { disable(); }
        catch(Exception e) {
          Log.d.error($"Error while disabling SDK handled offerwall {network}", e);
        }
      };
    }

    /// <summary>
    /// Each call reaches the SDK again, even with an unchanged value; exceptions from it are
    /// already caught.
    /// </summary>
    public void setEnabled(bool enabled) {
      if (enabled) enable();
      else disable();
    }
  }
}
