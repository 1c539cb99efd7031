/*
 * Ties subscriptions to a tracker's lifetime. The subscribe extension registers each new
 * subscription, and Dispose disposes every tracked item in insertion order, then empties the list,
 * so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.dispose {
  public interface IDisposableTracker : IDisposable {
    void track(IDisposable disposable);
  }

  public static class DisposableTrackerExts {
    // The subscription lives until the tracker is disposed.
    public static Reactive.Subscription subscribe<A>(this Reactive.IObservable<A> o, IDisposableTracker tracker, Act<A> onEvent) {
      var sub = o.subscribe(onEvent);
      tracker.track(sub);
      return sub;
    }
  }

  public class DisposableTracker : IDisposableTracker {
    readonly List<IDisposable> list = new List<IDisposable>();

    /// <summary>
    /// The same item added twice is disposed twice.
    /// </summary>
    public void track(IDisposable disposable) => list.Add(disposable);

    public void Dispose() {
      foreach (var d in list) d.Dispose();
      list.Clear();
    }
  }
}
