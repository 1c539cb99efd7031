/*
 * Immutable holder for three placement id strings, one each for banner, interstitial and rewarded,
 * plus a flag for preloading banners.
 */
namespace com.beltelor.ObroVia.Configuration {
    public struct AerservCfg {
        /// <summary>
        /// All four fields are set only by the constructor, so a value never changes after
        /// creation.
        /// </summary>
        public readonly string bannerPlacementId;
        public readonly string interstitialPlacementId;
        public readonly string rewardedPlacementId;
        public readonly bool preloadBanners;

        public AerservCfg(
            string bannerPlacementId,
            string interstitialPlacementId,
            string rewardedPlacementId,
            bool preloadBanners
        ) {
            this.bannerPlacementId = bannerPlacementId;
            this.interstitialPlacementId = interstitialPlacementId;
            this.rewardedPlacementId = rewardedPlacementId;
            this.preloadBanners = preloadBanners;
        }

        /// <summary>
        /// The text form lists the three placement ids under their field names.
        /// </summary>
        public override string ToString() =>
            $"{nameof(AerservCfg)}" +
            $"[{nameof(bannerPlacementId)}: {bannerPlacementId}, " +
            $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, " +
            $"{nameof(rewardedPlacementId)}: {rewardedPlacementId}, ]";
    }
}
