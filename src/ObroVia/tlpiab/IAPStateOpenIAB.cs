/*
 * Extends the preference-backed purchase state with two futures, one for the store price and one
 * for purchase details, each paired with a promise that code outside the class completes.
 * Recording a purchase with details completes the details promise and then sets the stored flag,
 * so the reactive purchased value can carry that future.
 */
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.tlpiab {
  // Stuff requiring IAB context.
  class IAPStateOpenIAB : IAPStatePrefStored {
    internal readonly Promise<StorePrice> storePricePromise;
    readonly Promise<IAPPurchaseDetails> iapPurchaseDetailsPromise;

    public override Future<StorePrice> storePrice { get; }
    protected override Future<IAPPurchaseDetails> iapPurchaseDetails { get; }

    public IAPStateOpenIAB(IAP iap) : base(iap) {
      iapPurchaseDetails = Future<IAPPurchaseDetails>.async(out iapPurchaseDetailsPromise);
      storePrice = Future<StorePrice>.async(out storePricePromise);
      // The base ctor ran before iapPurchaseDetails was set.
      setPurchased(purchasedPrefVal.value);
    }

    public void setPurchasedWithDetails(Option<IAPPurchaseDetails> detailsOpt) {
      // With None nothing is completed and the flag is cleared; with Some the details promise is
      // completed before the flag is set to true.
      foreach (var details in detailsOpt) iapPurchaseDetailsPromise.tryComplete(details);
      setPurchased(detailsOpt.isSome);
    }
    public void setPurchased() => setPurchased(true);
  }
}
