/*
 * Immutable MoPub ad unit ids, kept in phone and tablet pairs for banners, interstitials and
 * rewarded ads, plus a banner preload flag. The struct stores both members of each pair and does
 * not choose between them. Every field is fixed at construction.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct MoPubCfg {
    public readonly string bannerAdId, tabletBannerAdId;
    public readonly string interstitialAdId, tabletInterstitialAdId;
    public readonly string rewardedAdId, tabletRewardedAdId;
    /// <summary>
    /// Applies to banners only; interstitials and rewarded ads have no preload setting here.
    /// </summary>
    public readonly bool preloadBanners;

    public MoPubCfg(
      string bannerAdId, string tabletBannerAdId,
      string interstitialAdId, string tabletInterstitialAdId,
      string rewardedAdId, string tabletRewardedAdId,
      bool preloadBanners
    ) {
      this.bannerAdId = bannerAdId;
      this.tabletBannerAdId = tabletBannerAdId;
      this.interstitialAdId = interstitialAdId;
      this.tabletInterstitialAdId = tabletInterstitialAdId;
      this.rewardedAdId = rewardedAdId;
      this.tabletRewardedAdId = tabletRewardedAdId;
      this.preloadBanners = preloadBanners;
    }

    public override string ToString() =>
      $"{nameof(MoPubCfg)}[" +
        $"{nameof(bannerAdId)}: {bannerAdId}, " +
        $"{nameof(tabletBannerAdId)}: {tabletBannerAdId}, " +
        $"{nameof(interstitialAdId)}: {interstitialAdId}, " +
        $"{nameof(tabletInterstitialAdId)}: {tabletInterstitialAdId}, " +
        $"{nameof(preloadBanners)}: {preloadBanners}" +
      "]";
  }
}
