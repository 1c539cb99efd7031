using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  public interface ISubscriptionHandler {
    /// <summary>
    /// True while the subscription counts as active; this may change at any time, not only after
    /// checkIfSubscribed.
    /// </summary>
    IRxVal<bool> subscriptionActive { get; }
    IRxVal<bool> contactingServer { get; }
    /// Some(true) subscribed, Some(false) not subscribed, None when the check failed.
    Future<Option<bool>> checkIfSubscribed();
    void registerInDebugConsole(DConsole dc);
  }
}
