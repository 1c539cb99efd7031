/*
 * Bundles the app id and the interstitial and rewarded zone ids for this ad network as one
 * immutable value, printable for logs.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct AdColonyCfg {
    public readonly string appId;
    public readonly string interstitialZoneId;
    public readonly string rewardedZoneId;

    public AdColonyCfg(
      string appId, string interstitialZoneId, string rewardedZoneId
    ) {
      this.appId = appId;
      this.interstitialZoneId = interstitialZoneId;
      this.rewardedZoneId = rewardedZoneId;
    }

    /// <summary>
    /// GetType().Name gives the struct's own name, so the printout reads like "AdColonyCfg[appId:
    /// ..., ...]".
    /// </summary>
    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(appId)}: {appId}, " +
      $"{nameof(interstitialZoneId)}: {interstitialZoneId}, " +
      $"{nameof(rewardedZoneId)}: {rewardedZoneId}" +
      "]";
  }
}
