/*
 * Carries the interstitial, banner and rewarded unit ids for this ad network, plus an optional
 * child-directed flag, as one immutable value.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
  public struct AdmobCfg {
    public readonly string interstitialId;
    public readonly string bannerId;
    public readonly string rewardedId;
    /// <summary>
    /// An Option, so a config can leave the flag absent instead of having to choose true or false.
    /// </summary>
    public readonly Option<bool> childDirected;

    public AdmobCfg(
      string interstitialId, string bannerId, string rewardedId,
      Option<bool> childDirected
    ) {
      this.interstitialId = interstitialId;
      this.bannerId = bannerId;
      this.rewardedId = rewardedId;
      this.childDirected = childDirected;
    }

    /// <summary>
    /// The flag is printed through Option's own ToString, so an absent value shows however Option
    /// renders emptiness.
    /// </summary>
    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(interstitialId)}: {interstitialId}, " +
      $"{nameof(bannerId)}: {bannerId}, " +
      $"{nameof(rewardedId)}: {rewardedId}, " +
      $"{nameof(childDirected)}: {childDirected} " +
      "]";
  }
}
