/*
 * Immutable Smaato settings held in a class. It stores integer publisher and ad space ids for
 * banner, interstitial and video, an optional banner keyword list and search query, COPPA and
 * location flags, a banner reload frequency and a preload flag. Optional text is Option<string>
 * rather than null, so absence is explicit.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public class SmaatoCfg {
    public readonly int publisherId, bannerAdSpaceId, interstitialAdSpaceId;
    public readonly Option<string> bannerKeywordList, bannerSearchQuery;
    public readonly bool bannerEnableCoppa;
    public readonly bool preloadBanner;
    /// <summary>
    /// Unsigned, so a negative reload frequency cannot be stored. This class does not fix the unit.
    /// </summary>
    public readonly uint bannerReloadFrequency;
    public readonly bool locationUpdate;
    public readonly int videoAdSpaceId;

    /// <summary>
    /// Parameter order differs from field order: videoAdSpaceId and preloadBanner come last.
    /// Positional callers must follow this signature, not the field list.
    /// </summary>
    public SmaatoCfg(
      int publisherId, int bannerAdSpaceId, int interstitialAdSpaceId,
      Option<string> bannerKeywordList, Option<string> bannerSearchQuery,
      bool bannerEnableCoppa, uint bannerReloadFrequency, bool locationUpdate,
      int videoAdSpaceId, bool preloadBanner
    ) {
      this.publisherId = publisherId;
      this.bannerAdSpaceId = bannerAdSpaceId;
      this.interstitialAdSpaceId = interstitialAdSpaceId;
      this.bannerKeywordList = bannerKeywordList;
      this.bannerSearchQuery = bannerSearchQuery;
      this.bannerEnableCoppa = bannerEnableCoppa;
      this.bannerReloadFrequency = bannerReloadFrequency;
      this.locationUpdate = locationUpdate;
      this.videoAdSpaceId = videoAdSpaceId;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() =>
      $"{nameof(SmaatoCfg)}[" +
        $"{nameof(publisherId)}: {publisherId}, " +
        $"{nameof(bannerAdSpaceId)}: {bannerAdSpaceId}, " +
        $"{nameof(interstitialAdSpaceId)}: {interstitialAdSpaceId}, " +
        $"{nameof(bannerKeywordList)}: {bannerKeywordList}, " +
        $"{nameof(bannerSearchQuery)}: {bannerSearchQuery}, " +
        $"{nameof(bannerEnableCoppa)}: {bannerEnableCoppa}, " +
        $"{nameof(bannerReloadFrequency)}: {bannerReloadFrequency}, " +
        $"{nameof(locationUpdate)}: {locationUpdate}, " +
        $"{nameof(videoAdSpaceId)}: {videoAdSpaceId}, " +
        $"{nameof(preloadBanner)}: {preloadBanner}, " +
      "]";
  }
}
