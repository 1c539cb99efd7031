/*
 * Dispatches on the concrete type of an IAP store to one of three handlers, one each for Apple,
 * Amazon and Google Play. voidMatch runs a side effect and match returns a value. The two differ
 * when the store is null or some other subtype: voidMatch then does nothing, while match throws.
 */
using System;

namespace com.beltelor.ObroVia.Purchases {
  public static class StoreMatcher {
    public static void voidMatch(this IAP.Store obj,
      Action<IAP.AppleStore> appleStore,
      Action<IAP.AmazonStore> amazonStore,
      Action<IAP.GooglePlayStore> googlePlayStore
    ) {
      // Type patterns never match null, so a null store, like an unlisted subtype, falls through
      // with no handler called.
      switch (obj) {
        case IAP.AppleStore appleStore_: appleStore(appleStore_); break;
        case IAP.AmazonStore amazonStore_: amazonStore(amazonStore_); break;
        case IAP.GooglePlayStore googlePlayStore_: googlePlayStore(googlePlayStore_); break;
      }
    }

    public static A match<A>(this IAP.Store obj,
      Func<IAP.AppleStore, A> appleStore,
      Func<IAP.AmazonStore, A> amazonStore,
      Func<IAP.GooglePlayStore, A> googlePlayStore
    ) {
      switch (obj) {
        case IAP.AppleStore appleStore_: return appleStore(appleStore_);
        case IAP.AmazonStore amazonStore_: return amazonStore(amazonStore_);
        case IAP.GooglePlayStore googlePlayStore_: return googlePlayStore(googlePlayStore_);
        // This is reached by a null store or by any Store subtype not listed above.
        default: throw new ArgumentOutOfRangeException(nameof(obj), obj, "Should never reach this");
      }
    }
  }
}
