using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.sweet_pricing {
  // The Sweet Pricing SDK once started on the device: the A/B price-point variant of this session.
  public class SweetPricingInitialized {
    readonly AndroidJavaObject sdk;
    public readonly Variant variant;

    public SweetPricingInitialized() {
      sdk = new AndroidJavaClass("com.sweetpricing.SweetPricing").CallStatic<AndroidJavaObject>("getInstance");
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
      foreach (var s in sp) foreach (var spSku in sku) s.trackPurchase(spSku, originalJson, signature);
    }
  }

  public readonly record struct SPSku(string sku) {
    public override string ToString() => $"{nameof(SPSku)}({sku})";
  }

  public struct ProductId {
    public readonly int id;
    public ProductId(int id) { this.id = id; }
    public override string ToString() => $"{nameof(ProductId)}({id})";
  }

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
  public readonly record struct Price(int cents) {
    public override string ToString() => $"{cents / 100d:F2}€";
  }
}
