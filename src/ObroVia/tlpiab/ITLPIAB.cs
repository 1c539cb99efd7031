using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab {
  public interface IAPState {
    // Some once the IAP was ever purchased; its future holds the purchase details when the store gave them.
    IRxVal<Option<Future<IAPPurchaseDetails>>> isPurchased { get; }
    /// <summary>
    /// Completes once the store reports a price. It may never complete.
    /// </summary>
    Future<StorePrice> storePrice { get; }
  }

  public interface IAPStateProvider {
    IAPState getState(IAP iap);
  }

  public interface ITLPIAB : IAPStateProvider {
    // Some when the store supports billing.
    Future<Option<ITLPSupportedIAB>> billingSupported { get; }
  }

  public interface ITLPSupportedIAB : IAPStateProvider {
    void trackStoreView();
    // None when the purchase did not happen.
    Future<Option<PurchaseResult>> purchase(IAP iap);
    void restorePurchases();
  }

  public interface PurchaseResult {
    // None when consumed, the error otherwise.
    Future<Option<ErrorMsg>> consume();
  }
}
