/*
 * Singleton billing backend that reports billing as unsupported but still serves a per-product
 * state from IAPStateStorage.
 */
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.tlpiab {
  class FakeTLPIAB : ITLPIAB {
    public static readonly FakeTLPIAB instance = new FakeTLPIAB();
    /// <summary>
    /// The private constructor leaves the shared instance as the only one.
    /// </summary>
    private FakeTLPIAB() { }

    private readonly IAPStateStorage<IAPStatePrefStored> purchases = 
      new IAPStateStorage<IAPStatePrefStored>(iap => new IAPStatePrefStored(iap));

    /// <summary>
    /// Built once, so every caller gets the same completed future holding None.
    /// </summary>
    public Future<Option<ITLPSupportedIAB>> billingSupported { get; } = 
      Future.successful(Option<ITLPSupportedIAB>.None);
    public IAPState getState(IAP iap) => purchases.getState(iap);
  }
}
