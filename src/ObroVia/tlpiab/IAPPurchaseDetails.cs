/*
 * Value pairing a product sku with its purchase token; two values are equal only when both strings
 * match, and ToString shows both.
 */
namespace com.beltelor.ObroVia.tlpiab {
  public struct IAPPurchaseDetails {
    public readonly string sku, token;

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      // Null and boxed values of other types compare unequal.
      return obj is IAPPurchaseDetails && Equals((IAPPurchaseDetails) obj);
    }

    public bool Equals(IAPPurchaseDetails other) =>
      sku == other.sku && token == other.token;

    public override int GetHashCode() {
      unchecked {
        // A null field hashes as 0, and unchecked lets the multiply by 397 wrap on overflow; when
        // both fields are null the result is 0.
        return ((sku != null ? sku.GetHashCode() : 0) * 397) ^ (token != null ? token.GetHashCode() : 0);
      }
    }

    public IAPPurchaseDetails(string sku, string token) {
      this.sku = sku;
      this.token = token;
    }

    public override string ToString() =>
      $"{nameof(IAPPurchaseDetails)}[" +
        $"{nameof(sku)}: {sku}, " +
        $"{nameof(token)}: {token}" +
      "]";
  }
}
