/*
 * Immutable Epom settings: three placement keys, the ad server address, a banner refresh interval,
 * and two audience flags. It defines no Equals or GetHashCode of its own, so comparisons use the
 * default struct value equality. ToString lists every field.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct EpomCfg {
    public readonly string bannerPlacementKey, interstitialPlacementKey, rewardedPlacementKey, adServerUrl;
    /// <summary>
    /// The struct does no range check, so zero or negative intervals pass through unchanged to
    /// whoever reads it.
    /// </summary>
    public readonly int bannerRefreshIntervalInSeconds;
    public readonly bool isChildrenDirected, isFamilyDirected;
    public EpomCfg(
      string bannerPlacementKey, 
      string interstitialPlacementKey, 
      string rewardedPlacementKey,
      string adServerUrl,
      int bannerRefreshIntervalInSeconds,
      bool isChildrenDirected,
      bool isFamilyDirected
    ) {
      this.bannerPlacementKey = bannerPlacementKey;
      this.interstitialPlacementKey = interstitialPlacementKey;
      this.rewardedPlacementKey = rewardedPlacementKey;
      this.adServerUrl = adServerUrl;
      this.bannerRefreshIntervalInSeconds = bannerRefreshIntervalInSeconds;
      this.isChildrenDirected = isChildrenDirected;
      this.isFamilyDirected = isFamilyDirected;
    }

    public override string ToString() =>
      $"{nameof(EpomCfg)}[" +
        $"{nameof(bannerPlacementKey)}: {bannerPlacementKey}, " +
        $"{nameof(interstitialPlacementKey)}: {interstitialPlacementKey}, " +
        $"{nameof(rewardedPlacementKey)}: {rewardedPlacementKey}, " +
        $"{nameof(adServerUrl)}: {adServerUrl}, " +
        $"{nameof(bannerRefreshIntervalInSeconds)}: {bannerRefreshIntervalInSeconds}, " +
        $"{nameof(isChildrenDirected)}: {isChildrenDirected}, " +
        $"{nameof(isFamilyDirected)}: {isFamilyDirected}, " +
      "]";
  }
}
