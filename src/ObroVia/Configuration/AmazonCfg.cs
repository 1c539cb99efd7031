/*
 * Carries Amazon ad settings as an immutable struct and turns configuration text into AmazonAdSize
 * values. The parser runs the string parser first and then flatMaps its text through parse, so the
 * None that parse returns for unknown text flows into the parser's result.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Configuration.Config;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct AmazonCfg {
    public readonly string appKey;
    public readonly AmazonAdSize bannerSize;
    public readonly bool preloadBanners;
    public AmazonCfg(string appKey, AmazonAdSize bannerSize, bool preloadBanners) {
      this.appKey = appKey;
      this.bannerSize = bannerSize;
      this.preloadBanners = preloadBanners;
    }

    public override string ToString() =>
      $"{nameof(AmazonCfg)}["
        + $"{nameof(appKey)}: {appKey}, " 
        + $"{nameof(bannerSize)}: {bannerSize}, " 
        + $"{nameof(preloadBanners)}: {preloadBanners}, " 
      + "]";
  }

  public static class AmazonAdSize_ {
    public static Config.Parser<AmazonAdSize> parser =
      stringParser.flatMap(parse);

    /// <summary>
    /// Matches the size text exactly and case-sensitively. "320x50" gives SIZE_320x50, while
    /// "320X50" or " 320x50" falls to the default and yields None. The two non-numeric keys select
    /// the automatic sizes.
    /// </summary>
    public static Option<AmazonAdSize> parse(string size) {
      switch (size) {
        case "320x50":  return AmazonAdSize.SIZE_320x50.some();
        case "300x250": return AmazonAdSize.SIZE_300x250.some();
        case "600x90":  return AmazonAdSize.SIZE_600x90.some();
        case "728x90":  return AmazonAdSize.SIZE_728x90.some();
        case "1024x50": return AmazonAdSize.SIZE_1024x50.some();
        case "auto_scale_width": return AmazonAdSize.SIZE_AUTO.some();
        case "auto_no_scale":    return AmazonAdSize.SIZE_AUTO_NO_SCALE.some();
        default: return Option<AmazonAdSize>.None;
      }
    }
  }
}
