using com.beltelor.ObroVia.Purchases;
using static com.beltelor.ObroVia.Purchases.IAP;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.tlpiab {
  public class EditorTLPIAB : ITLPIAB, ITLPSupportedIAB {
    private readonly Option<SweetPricingInitialized> sweetPricing;
    
    private const string testPurchaseData = "TEST PURCHASE JSON";
    private const string testPurchaseSignature = "TEST PURCHASE SIGNATURE";
    
    public Store store { get; }
    private readonly IAPStateStorage<IAPStateEditor> states = 
      new IAPStateStorage<IAPStateEditor>(iap => new IAPStateEditor(iap));

    private class IAPStateEditor : IAPStatePrefStored {
      public override Future<StorePrice> storePrice { get; }

      public IAPStateEditor(IAP iap) : base(iap) {
        // The price is known up front, so consumers get a completed future instead of waiting on a
        // store query.
        storePrice = Future.successful(new StorePrice("EDTR"));
      }

      /// <summary>
      /// Marks this product as bought by calling the base setPurchased with true.
      /// </summary>
      public void setPurchased() => setPurchased(true);
    }

    public EditorTLPIAB(Store store, Option<SweetPricingInitialized> sweetPricing) {
      this.sweetPricing = sweetPricing;
      this.store = store;
    }

    /// <summary>
    /// Completes at once with this object, so callers go straight down the supported path.
    /// </summary>
    public Future<Option<ITLPSupportedIAB>> billingSupported => 
      Future.successful(F.some<ITLPSupportedIAB>(this));

    public IAPState getState(IAP iap) => states.getState(iap);

    /// <summary>
    /// Store-view tracking is forwarded to the sweet pricing option given at construction.
    /// </summary>
    public void trackStoreView() =>
      sweetPricing.trackStoreView();

    /// <summary>
    /// Every purchase completes at once with None, so no purchase result is ever produced here.
    /// </summary>
    public Future<Option<PurchaseResult>> purchase(IAP iap) => 
      Future.successful(F.none<PurchaseResult>());

    public void restorePurchases() {
    }
  }
}
