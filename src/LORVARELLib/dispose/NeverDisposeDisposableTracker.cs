using System;

namespace com.beltelor.LORVARELLib.dispose {
  // For subscriptions that live as long as the app: it keeps nothing and disposes nothing.
  public class NeverDisposeDisposableTracker : IDisposableTracker {
    public static readonly NeverDisposeDisposableTracker instance = new NeverDisposeDisposableTracker();

    NeverDisposeDisposableTracker() {}

    public void track(IDisposable disposable) {}
    public void Dispose() {}
  }
}
