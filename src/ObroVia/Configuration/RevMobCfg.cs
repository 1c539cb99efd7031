/*
 * Holds this ad network's app id, the banner, interstitial and rewarded placement ids, and the
 * banner's width and height percentages as one immutable value.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct RevMobCfg {
    public readonly string appId;
    public readonly string bannerPlacementId;
    public readonly string interstitialPlacementId;
    public readonly string rewardedPlacementId;
    /// <summary>
    /// Stored as given; nothing here checks the range of either percentage.
    /// </summary>
    public readonly float bannerWidthPercentage;
    public readonly float bannerHeightPercentage;


    public RevMobCfg(
      string appId, string bannerPlacementId, string interstitialPlacementId,
      string rewardedPlacementId, float bannerWidthPercentage, float bannerHeightPercentage
      ) {
      this.appId = appId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerWidthPercentage = bannerWidthPercentage;
      this.bannerHeightPercentage = bannerHeightPercentage;
    }

    /// <summary>
    /// Prints the app and placement ids only; the two banner percentages do not appear in the
    /// output.
    /// </summary>
    public override string ToString() =>
        $"{GetType().Name}[" +
        $"{nameof(appId)}: {appId}, " +
        $"{nameof(bannerPlacementId)}: {bannerPlacementId}, " +
        $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, " +
        $"{nameof(rewardedPlacementId)}: {rewardedPlacementId} " +
        "]";
  }
}
