/*
 * Caches one state object per IAP, building it through the supplied factory the first time that
 * item is requested and returning the same instance afterwards.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Extensions;
using System;
#pragma warning disable 1574
namespace com.beltelor.ObroVia.tlpiab {
  class IAPStateStorage<A> where A : IAPState {
    readonly Fn<IAP, A> createA;
    readonly Dictionary<IAP, A> states = new Dictionary<IAP, A>();

    public IAPStateStorage(Fn<IAP, A> createA) {
      this.createA = createA;
    }

    public A getState(IAP iap) => states.getOrUpdate(iap, () => createA(iap));
  }
}
