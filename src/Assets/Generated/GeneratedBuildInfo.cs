/*
 * Build-time constants naming the product and bundle, with no game variant and Google Play, with
 * its public key, as the store that iapStore gives to purchase code.
 */
using com.beltelor.LORVARELLib.Functional;

// Written by the build from the game's player settings.
public static class GeneratedBuildInfo {
  public const string productName = "ObroVia";
  public const string productShortName = "obrovia";
  public const string bundleIdentifier = "com.beltelor.obrovia";
  public static readonly Option<string> gameVariantName = Option<string>.None;
  public static readonly Option<com.beltelor.ObroVia.Purchases.IAP.Store> iapStore =
    F.some<com.beltelor.ObroVia.Purchases.IAP.Store>(new com.beltelor.ObroVia.Purchases.IAP.GooglePlayStore("google-play-public-key"));
}
