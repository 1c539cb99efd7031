/*
 * Holds two immutable value types for interstitial and fallback ad setup. They do no work of their
 * own: they carry values and provide structural equality, hashing and a readable string.
 * FallbackAdsCfg pairs two zero-argument functions, each of which may produce a fallback
 * interstitial or banner. InterstitialsCfg bundles three integer timing values, an
 * AdWaterfallConfig and the same kind of interstitial fallback function. The fallbacks are stored
 * as Fn values, so equality and hashing depend on those values' own Equals and GetHashCode, not on
 * what calling them would return.
 */
using System;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct FallbackAdsCfg : IEquatable<FallbackAdsCfg> {
    /// <summary>
    /// Shared default whose two functions both return None, so no fallback interstitial or banner
    /// is offered.
    /// </summary>
    public static readonly FallbackAdsCfg empty =
      new FallbackAdsCfg(
        new Fn<Option<ShowInterstitialFn>>(() => Option<ShowInterstitialFn>.None),
        new Fn<Option<BannerShowHideFns>>(() => Option<BannerShowHideFns>.None)
      );

    public readonly Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial;
    public readonly Fn<Option<BannerShowHideFns>> retrieveFallbackBanner;

    public FallbackAdsCfg(
      Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial, 
      Fn<Option<BannerShowHideFns>> retrieveFallbackBanner
    ) {
      this.retrieveFallbackInterstitial = retrieveFallbackInterstitial;
      this.retrieveFallbackBanner = retrieveFallbackBanner;
    }

    public override string ToString() => 
      $"{nameof(FallbackAdsCfg)}(" +
        $"retrieveFallbackInterstitial: {retrieveFallbackInterstitial}, " + 
        $"retrieveFallbackBanner: {retrieveFallbackBanner}" + 
      ")";

    /// <summary>
    /// Folds the two field hashes with multiply-by-397-then-XOR inside unchecked, so the
    /// multiplication wraps instead of throwing. A null function contributes 0. With hashes h1 and
    /// h2 the result is (0*397 ^ h1)*397 ^ h2, which is h1*397 ^ h2.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        int hashCode = 0;
        hashCode = (hashCode * 397) ^ (retrieveFallbackInterstitial == null ? 0 : retrieveFallbackInterstitial.GetHashCode());
        hashCode = (hashCode * 397) ^ (retrieveFallbackBanner == null ? 0 : retrieveFallbackBanner.GetHashCode());
        return hashCode;
      }
    }

    /// <summary>
    /// Compares field by field, in the same order GetHashCode folds them. Equal values therefore
    /// hash alike as long as the function values' own Equals and GetHashCode agree.
    /// </summary>
    public bool Equals(FallbackAdsCfg other) => 
      retrieveFallbackInterstitial.Equals(other.retrieveFallbackInterstitial) && 
      retrieveFallbackBanner.Equals(other.retrieveFallbackBanner);

    /// <summary>
    /// A null or any other type yields false. Otherwise it unboxes and defers to the typed Equals.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is FallbackAdsCfg && Equals((FallbackAdsCfg) obj);
    }

    /// <summary>
    /// Gives == and != value semantics through the typed Equals. Both sides are structs, so no null
    /// check is needed.
    /// </summary>
    public static bool operator ==(FallbackAdsCfg left, FallbackAdsCfg right) => left.Equals(right);
    public static bool operator !=(FallbackAdsCfg left, FallbackAdsCfg right) => !left.Equals(right);
  }

  /// <summary>
  /// Settings for showing interstitials: three integer timing values, the waterfall configuration
  /// used for them, and a function that can supply a fallback interstitial.
  /// </summary>
  public struct InterstitialsCfg : IEquatable<InterstitialsCfg> {
    public readonly int refreshPeriod;
    public readonly int firstInterstitialDelay, cooldownBetweenInterstitials;
    public readonly AdWaterfallConfig waterfallConfig;
    public readonly Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial;

    public InterstitialsCfg(
      int refreshPeriod, 
      int firstInterstitialDelay, int cooldownBetweenInterstitials, 
      AdWaterfallConfig waterfallConfig,
      Fn<Option<ShowInterstitialFn>> retrieveFallbackInterstitial
    ) {
      this.refreshPeriod = refreshPeriod;
      this.firstInterstitialDelay = firstInterstitialDelay;
      this.cooldownBetweenInterstitials = cooldownBetweenInterstitials;
      this.waterfallConfig = waterfallConfig;
      this.retrieveFallbackInterstitial = retrieveFallbackInterstitial;
    }

    public override string ToString() => 
      $"{nameof(InterstitialsCfg)}(" +
        $"{nameof(refreshPeriod)}: {refreshPeriod}, " + 
        $"{nameof(firstInterstitialDelay)}: {firstInterstitialDelay}, " + 
        $"{nameof(cooldownBetweenInterstitials)}: {cooldownBetweenInterstitials}, " + 
        $"{nameof(waterfallConfig)}: {waterfallConfig}, " +
        $"{nameof(retrieveFallbackInterstitial)}: {retrieveFallbackInterstitial}" +
      ")";

    /// <summary>
    /// Uses the same 397 multiply-XOR chain starting from 0, so refreshPeriod alone seeds the
    /// value. For refreshPeriod 30 and firstInterstitialDelay 5, the first two steps give 30, then
    /// 30*397 ^ 5 = 11910 ^ 5 = 11907.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        int hashCode = 0;
        hashCode = (hashCode * 397) ^ refreshPeriod;
        hashCode = (hashCode * 397) ^ firstInterstitialDelay;
        hashCode = (hashCode * 397) ^ cooldownBetweenInterstitials;
        hashCode = (hashCode * 397) ^ waterfallConfig.GetHashCode();
        hashCode = 
          (hashCode * 397) ^ 
          (retrieveFallbackInterstitial == null ? 0 : retrieveFallbackInterstitial.GetHashCode());
        return hashCode;
      }
    }

    /// <summary>
    /// Compares all five fields joined by &amp;&amp;, so the first mismatch ends the comparison.
    /// </summary>
    public bool Equals(InterstitialsCfg other) =>
      refreshPeriod == other.refreshPeriod &&
      firstInterstitialDelay == other.firstInterstitialDelay &&
      cooldownBetweenInterstitials == other.cooldownBetweenInterstitials &&
      waterfallConfig.Equals(other.waterfallConfig) &&
      retrieveFallbackInterstitial.Equals(other.retrieveFallbackInterstitial);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is InterstitialsCfg && Equals((InterstitialsCfg) obj);
    }

    public static bool operator ==(InterstitialsCfg left, InterstitialsCfg right) => left.Equals(right);
    public static bool operator !=(InterstitialsCfg left, InterstitialsCfg right) => !left.Equals(right);
  }
}
