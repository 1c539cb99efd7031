// Stand-in for the Sweet Pricing A/B-pricing SDK's Java side (com.sweetpricing.SweetPricing): hands out this session's
// price-point variant from the host's setting, and records the tracking calls.
using System.Collections.Generic;

namespace Android.com.sweetpricing {
  public class SweetPricing {
    static readonly SweetPricing instance = new();
    // Setting: the price-point SKU the session's variant gives each product id.
    public static readonly Dictionary<int, string> productSkus = new();
    // The tracking calls since reset: method and arguments.
    public static readonly List<(string method, object[] args)> tracked = new();

    SweetPricing() {}
    public static SweetPricing getInstance() => instance;

    public Variant getVariant() => new Variant(new Dictionary<int, string>(productSkus));
    public void trackStoreView() => tracked.Add(("trackStoreView", new object[0]));
    public void trackPurchase(string productSku, string purchaseData, string signature) =>
      tracked.Add(("trackPurchase", new object[] { productSku, purchaseData, signature }));

    public static void reset() { productSkus.Clear(); tracked.Clear(); }
  }

  public class Variant {
    readonly Dictionary<int, string> skus;
    internal Variant(Dictionary<int, string> skus) { this.skus = skus; }
    public string getProductSku(int productId) => skus.TryGetValue(productId, out var sku) ? sku : null;
  }
}
