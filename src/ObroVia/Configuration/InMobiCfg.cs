/*
 * Immutable InMobi settings: an account id string, numeric placement ids for banner, interstitial
 * and rewarded ads, a banner refresh interval, separate sizes for top and bottom banners, and a
 * preload flag.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct InMobiCfg {
    public readonly string accountId;
    /// <summary>
    /// Placement ids are long rather than int, so values beyond the 32-bit range fit.
    /// </summary>
    public readonly long bannerPlacementId;
    public readonly long interstitialPlacementId;
    public readonly long rewardedPlacementId;
    public readonly int bannerRefreshInterval;
    /// <summary>
    /// Top and bottom positions get independent Size values, so each can be configured on its own.
    /// </summary>
    public readonly Size topBannerSize, bottomBannerSize;
    public readonly bool preloadBanner;

    public InMobiCfg(
      string accountId, 
      long bannerPlacementId, long interstitialPlacementId, long rewardedPlacementId,
      int bannerRefreshInterval,
      Size topBannerSize, Size bottomBannerSize,
      bool preloadBanner
    ) {
      this.accountId = accountId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.topBannerSize = topBannerSize;
      this.bottomBannerSize = bottomBannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() =>
      $"{nameof(InMobiCfg)}[" +
        $"{nameof(accountId)}: {accountId}, " +
        $"{nameof(topBannerSize)}: {topBannerSize}, " +
        $"{nameof(bottomBannerSize)}: {bottomBannerSize}, " +
        $"{nameof(bannerPlacementId)}: {bannerPlacementId}, " +
        $"{nameof(bannerRefreshInterval)}: {bannerRefreshInterval}, " +
        $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, " +
        $"{nameof(rewardedPlacementId)}: {rewardedPlacementId}" +
      "]";
  }
}
