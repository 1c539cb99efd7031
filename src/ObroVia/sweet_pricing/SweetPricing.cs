/*
 * Wraps the Java Sweet Pricing singleton through Unity's JNI bridge. Constructing
 * SweetPricingInitialized fetches the instance and its variant, and both are kept for the object's
 * lifetime. The extension methods take an Option of it, so tracking calls do nothing when the SDK
 * was not started. The remaining structs are value types for SKUs, product ids, store/SDK SKU
 * pairs and prices.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.sweet_pricing {
  // The Sweet Pricing SDK once started on the device: the A/B price-point variant of this session.
  public class SweetPricingInitialized {
    readonly AndroidJavaObject sdk;
    public readonly Variant variant;

    public SweetPricingInitialized() {
      sdk = new AndroidJavaClass("com.sweetpricing.SweetPricing").CallStatic<AndroidJavaObject>("getInstance");
      // The variant is fetched once here, so every getProductSku call on this object answers from
      // the same variant.
      variant = new Variant(sdk.Call<AndroidJavaObject>("getVariant"));
    }

    public void trackStoreView() => sdk.Call("trackStoreView");

    public void trackPurchase(SPSku sku, string originalJson, string signature) =>
      sdk.Call("trackPurchase", sku.sku, originalJson, signature);
  }

  public class Variant {
    readonly AndroidJavaObject java;
    public Variant(AndroidJavaObject java) { this.java = java; }

    // The price-point SKU this variant gives the product.
    public SPSku getProductSku(ProductId productId) => new SPSku(java.Call<string>("getProductSku", productId.id));
  }

  public static class SweetPricingExts {
    public static void trackStoreView(this Option<SweetPricingInitialized> sp) {
      foreach (var s in sp) s.trackStoreView();
    }

    public static void trackPurchase(
      this Option<SweetPricingInitialized> sp, Option<SPSku> sku, string originalJson, string signature
    ) {
      // The purchase is tracked only when both the SDK and a Sweet Pricing SKU are present. If
      // either is None, nothing is sent.
      foreach (var s in sp) foreach (var spSku in sku) s.trackPurchase(spSku, originalJson, signature);
    }
  }

  public struct SPSku : IEquatable<SPSku> {
    public readonly string sku;
    public SPSku(string sku) { this.sku = sku; }
    /// <summary>
    /// string.Equals accepts nulls, so two SPSkus with null skus are equal, and a null sku hashes
    /// to 0 below.
    /// </summary>
    public bool Equals(SPSku other) => string.Equals(sku, other.sku);
    public override bool Equals(object obj) => obj is SPSku && Equals((SPSku) obj);
    public override int GetHashCode() => sku != null ? sku.GetHashCode() : 0;
    public static bool operator ==(SPSku left, SPSku right) => left.Equals(right);
    public static bool operator !=(SPSku left, SPSku right) => !left.Equals(right);
    public override string ToString() => $"{nameof(SPSku)}({sku})";
  }

  public struct ProductId {
    public readonly int id;
    public ProductId(int id) { this.id = id; }
    public override string ToString() => $"{nameof(ProductId)}({id})";
  }

  /// <summary>
  /// Holds the store's SKU, plus a Sweet Pricing SKU when one exists.
  /// </summary>
  public struct StoreAndSPSkus {
    public readonly Option<SPSku> sweetPricing;
    public readonly string store;

    public StoreAndSPSkus(Option<SPSku> sweetPricing, string store) {
      this.sweetPricing = sweetPricing;
      this.store = store;
    }

    public override string ToString() => $"{nameof(StoreAndSPSkus)}({store}, sp: {sweetPricing})";
  }

  // In euro-cents.
  public struct Price : IEquatable<Price> {
    public readonly int cents;
    public Price(int cents) { this.cents = cents; }
    public bool Equals(Price other) => cents == other.cents;
    public override bool Equals(object obj) => obj is Price && Equals((Price) obj);
    public override int GetHashCode() => cents;
    public static bool operator ==(Price left, Price right) => left.Equals(right);
    public static bool operator !=(Price left, Price right) => !left.Equals(right);
    /// <summary>
    /// The cents are divided by 100 and shown with two decimals, so 1999 prints as "19.99€". The
    /// decimal separator follows the current culture.
    /// </summary>
    public override string ToString() => $"{cents / 100d:F2}€";
  }
}
