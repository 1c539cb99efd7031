/*
 * Sets up the shared state of a subscription handler: a stored state per uniqueId, a purchase flag
 * built from the store over the given iaps, and a reactive flag saying whether the subscription
 * counts as active.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  abstract partial class SubscriptionHandlerBase {
    protected readonly IAPStateProvider iab;
    protected readonly string uniqueId;
    protected readonly ICollection<SubscriptionIAP> iaps;
    readonly IRxRef<bool> dConsoleForceActive = RxRef.a(false);

    /// <param name="activeWhileOffline">The shared offline data says subscribed; counts until the server answers.</param>
    protected SubscriptionHandlerBase(
      IAPStateProvider iab, string uniqueId, ICollection<SubscriptionIAP> iaps, bool activeWhileOffline
    ) {
      this.iab = iab;
      this.uniqueId = uniqueId;
      this.iaps = iaps;
      // The key holds uniqueId, so each handler stores its own state, which starts as
      // State.noInfo.
      _state = PrefVal.player.custom($"{nameof(SubscriptionHandlerBase)}_{uniqueId}_state", State.noInfo, stateRW);
      purchasedFromIab = iaps.Select(iap => iab.isPurchased(iap)).anyOf();
      contactedServerThisSession = RxRef.a(false);
      // Active if dConsoleForceActive is set, if the stored state has a valid date, or, with
      // activeWhileOffline, until the server is contacted this session; noInfo and notSubscribed
      // alone give false.
      subscriptionActive = dConsoleForceActive.flatMap(forceActive => state.flatMap(s => contactedServerThisSession.map(contacted =>
        forceActive
        || s.s.fold(noInfo => false, notSubscribed => false, hasDate => hasDate.valid)
        || !contacted && activeWhileOffline
      )));
    }
  }
}
