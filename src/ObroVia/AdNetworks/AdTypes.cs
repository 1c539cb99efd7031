/*
 * Small byte-free and byte-backed enums for ad formats, failures and types; AdType alone adds
 * Offerwall.
 */
namespace com.beltelor.ObroVia.AdNetworks {
  public enum AdFormat { Banner, Interstitial, Rewarded }
  public enum AdShowFailure : byte { FailCheck, FailException }
  public enum AdType : byte { Banner, Interstitial, Rewarded, Offerwall }
}
