/*
 * A serializable pair of a price-point SKU and a price in cents. Its properties wrap the raw
 * fields back into typed values. FormerlySerializedAs keeps data saved under the old field names
 * loading into these fields.
 */
using System;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.ObroVia.Purchases.sweet_pricing {
  [Serializable]
  public struct PricePoint {
    [SerializeField, FormerlySerializedAs("productId")] string spProductSku;
    [SerializeField, FormerlySerializedAs("priceInCents")] int _priceInCents;

    public PricePoint(SPSku spProductSku, Price price) {
      this.spProductSku = spProductSku.sku;
      _priceInCents = price.cents;
    }

    public SPSku productSku => new SPSku(spProductSku);
    public Price price => new Price(_priceInCents);

    /// <summary>
    /// The cents are divided as a double, so 199 prints as 1.99 under format F.
    /// </summary>
    public override string ToString() => $"{GetType().Name}[{_priceInCents / 100d:F} for {productSku}]";
  }
}
