/*
 * Adds a bool view of purchase status that is true when isPurchased holds a value.
 */
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab {
  public static class IAPStateExts {
    public static IRxVal<bool> isPurchasedBool(this IAPState s) =>
      s.isPurchased.map(a => a.isSome);
  }
}
