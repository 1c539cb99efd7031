/*
 * Immutable LoopMe settings with one app key per ad kind (banner, interstitial, rewarded). It has
 * no custom equality, so comparisons use default struct equality. ToString prints all three keys.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct LoopMeCfg {
    public readonly string bannerAppKey, interstitialAppKey, rewardedAppKey;

    public LoopMeCfg(string bannerAppKey, string interstitialAppKey, string rewardedAppKey) {
      this.bannerAppKey = bannerAppKey;
      this.interstitialAppKey = interstitialAppKey;
      this.rewardedAppKey = rewardedAppKey;
    }

    public override string ToString() =>
      $"{nameof(LoopMeCfg)}["
      + $"{nameof(bannerAppKey)}: {bannerAppKey}, " 
      + $"{nameof(interstitialAppKey)}: {interstitialAppKey}, " 
      + $"{nameof(rewardedAppKey)}: {rewardedAppKey} "
      + "]";
  }
}
