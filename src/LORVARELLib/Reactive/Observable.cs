using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface IObservable<out A> {
    Subscription subscribe(Act<A> onEvent);
  }

  public interface ISubject<A> : IObservable<A> {
    void push(A value);
  }

  public class Subject<A> : ISubject<A> {
    readonly List<Act<A>> observers = new List<Act<A>>();

    public Subscription subscribe(Act<A> onEvent) {
      observers.Add(onEvent);
      return new Subscription(() => observers.Remove(onEvent));
    }

    public void push(A value) {
      foreach (var observer in observers.ToArray()) observer(value);
    }
  }

  public class Subscription : IDisposable {
    public static readonly Subscription empty = new Subscription(() => {});

    Action onUnsubscribe;

    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }

    public bool isSubscribed => onUnsubscribe != null;

    public void Dispose() {
      var f = onUnsubscribe;
      onUnsubscribe = null;
      f?.Invoke();
    }
  }

  public static class ObservableExts {
    // Subscription lives as long as the game object does.
    public static Subscription subscribe<A>(this IObservable<A> o, GameObject tracker, Act<A> onEvent) {
      var sub = o.subscribe(onEvent);
      tracker.EnsureComponent<OnDestroyForwarder>().onEvent.subscribe(_ => sub.Dispose());
      return sub;
    }

    public static Subscription subscribe<A>(this IObservable<A> o, IDisposableTracker tracker, Act<A> onEvent) {
      var sub = o.subscribe(onEvent);
      tracker.track(sub);
      return sub;
    }
  }
}
