/*
 * A ScriptableObject asset that holds one product's price points. It turns a base SKU into one SKU
 * per price point, and the default price point keeps the base SKU unchanged. The serialized list
 * is copied into an immutable list on first read. create fills a new instance in code, giving the
 * same fields an asset would hold.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.ObroVia.Purchases.sweet_pricing {
  [CreateAssetMenu(menuName = "Game/IAP/SweetPricing Group")]
  public class SweetPricingGroup : ScriptableObject {
    [SerializeField, FormerlySerializedAs("_groupId")] int _productId;
    [SerializeField, FormerlySerializedAs("_defaultSku")] string _spDefaultSku;
    [SerializeField, NonEmpty] List<PricePoint> _pricePoints;
    /// <summary>
    /// The lazy copy is made from _pricePoints on first access, so changes to the list after that
    /// are not reflected in it.
    /// </summary>
    readonly LazyVal<ImmutableList<PricePoint>> pricePoinsL;

    public ProductId productId => new ProductId(_productId);
    public SPSku spDefaultSku => new SPSku(_spDefaultSku);
    public ImmutableList<PricePoint> pricePoints => pricePoinsL.strict;

    public SweetPricingGroup() {
      pricePoinsL = F.lazy(() => ImmutableList.CreateRange(_pricePoints));
    }

    public static SweetPricingGroup create(
      ProductId productId, SPSku defaultSku, ImmutableList<PricePoint> pricePoints
    ) {
      var spg = CreateInstance<SweetPricingGroup>();
      spg._productId = productId.id;
      spg._spDefaultSku = defaultSku.sku;
      // These are assigned before anything reads pricePoints, so the lazy copy still sees this
      // list.
      spg._pricePoints = pricePoints.ToList();
      return spg;
    }

    public override string ToString() => $"{nameof(SweetPricingGroup)}({_spDefaultSku},{_productId})";

    /// <summary>
    /// With base "gems", the default price-point SKU gives "gems", and a price point "p2" gives
    /// "gems_p2".
    /// </summary>
    public string transformSku(string baseSku, SPSku pricePointSku) =>
      pricePointSku == spDefaultSku ? baseSku : baseSku + "_" + pricePointSku.sku;

    /// <summary>
    /// The default value comes first, followed by one entry per price point with its transformed
    /// SKU and price. If a price point uses the default SKU, the base SKU appears twice, and the
    /// two entries may have different prices.
    /// </summary>
    public IEnumerable<SkuAndPrice> allSkus(SkuAndPrice defaultValue) => defaultValue.Yield().Concat(
      pricePoints.Select(pricePoint => new {pricePoint, sku = transformSku(defaultValue.sku, pricePoint.productSku)}).Select(a =>
        new SkuAndPrice(a.sku, a.pricePoint.price)
      )
    );
  }

  /// <summary>
  /// A concrete subclass that fixes the generic type argument, so fields can hold an optional group
  /// in serialized data.
  /// </summary>
  [System.Serializable]
  public class SweetPricingGroupOption : UnityOption<SweetPricingGroup> {
    public SweetPricingGroupOption() {}
    public SweetPricingGroupOption(Option<SweetPricingGroup> value) : base(value) {}
  }
}
