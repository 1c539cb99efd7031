/*
 * Holds this ad network's app id, app signature and offerwall price setting, with value equality
 * and a matching hash so two configs with the same fields compare equal.
 */
using com.beltelor.ObroVia.AdNetworks;

namespace com.beltelor.ObroVia.Configuration {
  public struct ChartboostCfg {
    public readonly string appId;
    public readonly string appSignature;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public ChartboostCfg(string appId, string appSignature, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) {
      this.appId = appId;
      this.appSignature = appSignature;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    /// <summary>
    /// string.Equals in its static form treats two nulls as equal and never throws, so configs with
    /// missing ids still compare.
    /// </summary>
    public bool Equals(ChartboostCfg other) {
      return string.Equals(appId, other.appId) && string.Equals(appSignature, other.appSignature) && moreExpensiveThanBanner == other.moreExpensiveThanBanner;
    }

    /// <summary>
    /// A null or boxed value of another type is never equal; a boxed ChartboostCfg is unboxed and
    /// compared field by field.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is ChartboostCfg && Equals((ChartboostCfg) obj);
    }

    /// <summary>
    /// Folds each field in with multiply-and-xor, a null string counting as 0; unchecked lets the
    /// product wrap on overflow instead of throwing, and equal configs always give equal hashes.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = appId != null ? appId.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ (appSignature != null ? appSignature.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ moreExpensiveThanBanner.GetHashCode();
        return hashCode;
      }
    }

    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(appId)}: {appId}, " +
      $"{nameof(appSignature)}: {appSignature}, " +
      $"{nameof(moreExpensiveThanBanner)}: {moreExpensiveThanBanner} " +
      "]";
  }
}
