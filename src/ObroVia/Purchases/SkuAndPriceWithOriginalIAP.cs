/*
 * Pairs a SKU-and-price value with the IAP it came from. Equality and hashing combine both fields,
 * and a null originalIAP is handled by both.
 */
using System;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.ObroVia.Purchases {
  public struct SkuAndPriceWithOriginalIAP {
    public readonly SkuAndPrice skuAndPrice;
    public readonly IAP originalIAP;

    public SkuAndPriceWithOriginalIAP(SkuAndPrice skuAndPrice, IAP originalIap) {
      this.skuAndPrice = skuAndPrice;
      originalIAP = originalIap;
    }

		#region Equals

		public bool Equals(SkuAndPriceWithOriginalIAP other)
    {
      // The static object.Equals returns true when both IAPs are null, and it does not dereference
      // a null.
      return skuAndPrice.Equals(other.skuAndPrice) && Equals(originalIAP, other.originalIAP);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      // A value of another type, or null, is never equal.
      return obj is SkuAndPriceWithOriginalIAP && Equals((SkuAndPriceWithOriginalIAP) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Multiplying by 397 spreads the first hash before the XOR. A null IAP adds 0, so the
        // result then depends only on skuAndPrice.
        return (skuAndPrice.GetHashCode() * 397) ^ (originalIAP != null ? originalIAP.GetHashCode() : 0);
      }
    }
		#endregion

    public override string ToString() => $"{GetType().Name}[{$"{nameof(skuAndPrice)}: {skuAndPrice}, "}{$"{nameof(originalIAP)}: {originalIAP} "}]";
  }
}
