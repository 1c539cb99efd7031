/*
 * Holds Inneractive banner and interstitial settings and maps skip-mode text to an enum. Keywords
 * are optional through Option<string>. The skip mode is an InneractiveInterstitialSkip.Mode, whose
 * parse never fails: unrecognised text is logged as an error and replaced by Default.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct InneractiveCfg {
    public readonly string bannerAppId;
    public readonly string interstitialAppId;
    public readonly int bannerRefreshInterval;
    public readonly Option<string> keywords;
    public readonly bool isPortrait;
    public readonly bool preloadBanner;
    public readonly InneractiveInterstitialSkip.Mode skipMode;
    
    
    public InneractiveCfg(
      string bannerAppId, string interstitialAppId, int bannerRefreshInterval, Option<string> keywords, 
      bool isPortrait, InneractiveInterstitialSkip.Mode skipMode, bool preloadBanner
    ) {
      this.bannerAppId = bannerAppId;
      this.interstitialAppId = interstitialAppId;
      this.bannerRefreshInterval = bannerRefreshInterval;
      this.keywords = keywords;
      this.isPortrait = isPortrait;
      this.skipMode = skipMode;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() =>
      $"{nameof(InneractiveCfg)}[" +
        $"{nameof(bannerAppId)}: {bannerAppId}, " +
        $"{nameof(interstitialAppId)}: {interstitialAppId}, " +
        $"{nameof(bannerRefreshInterval)}: {bannerRefreshInterval}, " +
        $"{nameof(keywords)}: {keywords}, " +
        $"{nameof(isPortrait)}: {isPortrait}, " +
        $"{nameof(skipMode)}: {skipMode}, " +
        $"{nameof(preloadBanner)}: {preloadBanner}" +
      "]";

    public enum Gender {
      MALE, FEMALE
    }
  }

  public static class InneractiveInterstitialSkip {
    /// <summary>
    /// Matches the four lowercase hyphenated names exactly and case-sensitively. "min-time" gives
    /// MinTime, while "MinTime" or null goes to the default branch. That branch logs an error
    /// naming the input and still returns Default, so the caller always gets a usable mode.
    /// </summary>
    public static Mode parse(string s) {
      switch (s) {
        case "default":
          return Mode.Default;
        case "min-time":
          return Mode.MinTime;
        case "immediately":
          return Mode.Immediately;
        case "disabled":
          return Mode.Disabled;
        default:
          Log.d.error(
            $"{s} could not be parsed to {nameof(Mode)} at {nameof(InneractiveInterstitialSkip)}. " +
            $"Setting to {nameof(Mode.Default)}"
          );
          return Mode.Default;
      }
    }

    public enum Mode {
      Default, MinTime, Immediately, Disabled
    }
  }
}
