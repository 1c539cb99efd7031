/*
 * Immutable holder for the three AppNext placement ids (banner, interstitial, incentivized), set
 * once in the constructor and listed by ToString. It is a class, so copies share one instance,
 * unlike the struct configs beside it.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public class AppNextCfg {
    public readonly string bannerId, interstitialId, incentivizedId;

    public AppNextCfg(string bannerId, string interstitialId, string incentivizedId) {
      this.bannerId = bannerId;
      this.interstitialId = interstitialId;
      this.incentivizedId = incentivizedId;
    }

    public override string ToString() =>
      $"{nameof(AppNextCfg)}["
        + $"{nameof(bannerId)}: {bannerId}, "
        + $"{nameof(interstitialId)}: {interstitialId}, "
        + $"{nameof(incentivizedId)}: {incentivizedId}"
      + "]";
  }
}
