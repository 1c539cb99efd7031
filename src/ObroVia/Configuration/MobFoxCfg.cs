/*
 * Immutable MobFox settings (a property id, a banner size and a preload flag) with full value
 * equality. The typed Equals, the boxed Equals, GetHashCode and the == and != operators all rest
 * on the same three fields.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using static com.beltelor.LORVARELLib.Configuration.ConfigExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct MobFoxCfg : System.IEquatable<MobFoxCfg> {
    public readonly string propertyId;
    public readonly Size bannerSize;
    public readonly bool preloadBanner;

    /// <summary>
    /// string.Equals tolerates a null propertyId on either side. The Size and bool comparisons
    /// complete the check.
    /// </summary>
    public bool Equals(MobFoxCfg other) => 
      string.Equals(propertyId, other.propertyId) && bannerSize.Equals(other.bannerSize) && preloadBanner == other.preloadBanner;

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is MobFoxCfg && Equals((MobFoxCfg) obj);
    }

    /// <summary>
    /// Uses the same 397 multiply-XOR fold as the other configs, written as one expression:
    /// ((h(propertyId)*397) ^ h(bannerSize))*397 ^ h(preloadBanner). A null id counts as 0, and
    /// overflow wraps inside unchecked.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        return ((((propertyId != null ? propertyId.GetHashCode() : 0) * 397) ^ bannerSize.GetHashCode()) * 397) ^ preloadBanner.GetHashCode();
      }
    }

    public static bool operator ==(MobFoxCfg left, MobFoxCfg right) => left.Equals(right);

    public static bool operator !=(MobFoxCfg left, MobFoxCfg right) => !left.Equals(right);

    public MobFoxCfg(string propertyId, Size bannerSize, bool preloadBanner) {
      this.propertyId = propertyId;
      this.bannerSize = bannerSize;
      this.preloadBanner = preloadBanner;
    }

    public override string ToString() =>
      $"{nameof(MobFoxCfg)}["
        + $"{nameof(propertyId)}: {propertyId}, "
        + $"{nameof(bannerSize)}: {bannerSize}, "
        + $"{nameof(preloadBanner)}: {preloadBanner}"
      + "]";
  }
}
