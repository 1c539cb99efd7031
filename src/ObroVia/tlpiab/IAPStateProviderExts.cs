/*
 * Looks up an item's state from a provider and returns its purchased status as a reactive boolean.
 */
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab {
  public static class IAPStateProviderExts {
    public static IRxVal<bool> isPurchased(this IAPStateProvider provider, IAP iap) =>
      provider.getState(iap).isPurchasedBool();
  }
}
