/*
 * Keeps an item's purchased flag in a per-player preference synced with the server, and mirrors it
 * into a reactive option that tracks the details future while the flag is set. Subclasses override
 * the two virtual futures; the base versions stay unfulfilled.
 */
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;
using Option = com.beltelor.LORVARELLib.Functional.Option<com.beltelor.LORVARELLib.Concurrent.Future<com.beltelor.ObroVia.tlpiab.IAPPurchaseDetails>>;
#pragma warning disable 1574
namespace com.beltelor.ObroVia.tlpiab {
  class IAPStatePrefStored : IAPState {
    protected readonly PrefVal<bool> purchasedPrefVal;

    public IRxVal<Option> isPurchased => _everBeenPurchased;

    public virtual Future<StorePrice> storePrice => Future<StorePrice>.unfulfilled;
    protected virtual Future<IAPPurchaseDetails> iapPurchaseDetails => Future<IAPPurchaseDetails>.unfulfilled;
    
    protected readonly IRxRef<Option> _everBeenPurchased = RxRef.a(Option.None);

    public IAPStatePrefStored(IAP iap) {
      // The key is built from the item's uniqueId, so items sharing an id share one stored flag;
      // false is the default when nothing is stored.
      purchasedPrefVal = PrefVal.player.boolean("purchase|" + iap.uniqueId, false, syncedWithServer: true);
      setPurchased(purchasedPrefVal.value);
    }

    protected void setPurchased(bool value) {
      purchasedPrefVal.value = value;
      // The preference is written first, then the option built from the flag and the details
      // future is pushed to subscribers.
      _everBeenPurchased.value = value.opt(iapPurchaseDetails);
    }
  }
}
