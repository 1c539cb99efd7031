/*
 * Push-based event streams: a Subject holds a list of callbacks and calls each one on push, and
 * each subscribe returns a Subscription whose Dispose runs its unsubscribe action at most once.
 * The operators wrap a source in a new observable that subscribes to the source afresh for each
 * subscriber, so no state is shared between subscribers. Disposing the outer subscription disposes
 * the source subscription it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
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
      // Removes one matching callback; a callback subscribed twice is called twice and needs two
      // disposals.
      return new Subscription(() => observers.Remove(onEvent));
    }

    public void push(A value) {
      // Iterates a copy, so a callback that subscribes or unsubscribes during push changes the
      // list only for later pushes.
      foreach (var observer in observers.ToArray()) observer(value);
    }
  }

  public class Subscription : IDisposable {
    public static readonly Subscription empty = new Subscription(() => {});

    Action onUnsubscribe;

    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }

    /// <summary>
    /// The action is cleared before it runs, so a second or re-entrant Dispose does nothing.
    /// </summary>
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
      // When the tracker's OnDestroyForwarder emits, the event subscription is disposed; the
      // returned subscription disposes both.
      var onDestroy = tracker.EnsureComponent<OnDestroyForwarder>().onEvent.subscribe(_ => sub.Dispose());
      return new Subscription(() => { sub.Dispose(); onDestroy.Dispose(); });
    }

    // Passes an event only when it differs from the one passed before it.
    public static IObservable<A> changedValues<A>(this IObservable<A> o) => new ChangedValues<A>(o);

    class ChangedValues<A> : IObservable<A> {
      readonly IObservable<A> source;

      public ChangedValues(IObservable<A> source) { this.source = source; }

      public Subscription subscribe(Act<A> onEvent) {
        // Each subscriber gets its own last value, and its first event always passes.
        var last = Option<A>.None;
        return source.subscribe(a => {
          if (last.isSome && EqualityComparer<A>.Default.Equals(last.get, a)) return;
          last = a.some();
          onEvent(a);
        });
      }
    }
  }

  public static class ObservableOps {
    class Lambda<A> : IObservable<A> {
      readonly Fn<Act<A>, Subscription> subscribeFn;
      public Lambda(Fn<Act<A>, Subscription> subscribeFn) { this.subscribeFn = subscribeFn; }
      public Subscription subscribe(Act<A> onEvent) => subscribeFn(onEvent);
    }

    public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> mapper) =>
      new Lambda<B>(onEvent => o.subscribe(a => onEvent(mapper(a))));

    public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> predicate) =>
      new Lambda<A>(onEvent => o.subscribe(a => { if (predicate(a)) onEvent(a); }));

    // The values that f gives Some for.
    public static IObservable<B> collect<A, B>(this IObservable<A> o, Fn<A, Functional.Option<B>> f) =>
      new Lambda<B>(onEvent => o.subscribe(a => { foreach (var b in f(a)) onEvent(b); }));

    // Events of both observables.
    public static IObservable<A> join<A>(this IObservable<A> o, IObservable<A> other) =>
      new Lambda<A>(onEvent => {
        var s1 = o.subscribe(onEvent);
        var s2 = other.subscribe(onEvent);
        return new Subscription(() => { s1.Dispose(); s2.Dispose(); });
      });

    // Events of all the observables.
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> os) => os.Aggregate(Observable.empty<A>(), (a, b) => a.join(b));

    // Passes an event only if the last passed one was at least the duration ago.
    public static IObservable<A> onceEvery<A>(this IObservable<A> o, Data.Duration duration, Concurrent.ITimeContext timeContext = null) =>
      new Lambda<A>(onEvent => {
        // The time context and the last time are per subscription; last starts at minus infinity
        // so the first event passes. With a 1 s duration, events at 0.2, 0.9 and 1.3 s pass at 0.2
        // and 1.3 only.
        var tc = Concurrent.ITimeContextExts.orDefault(timeContext);
        var last = float.NegativeInfinity;
        return o.subscribe(a => {
          var now = tc.passedSinceStartup.seconds;
          if (now - last < duration.seconds) return;
          last = now;
          onEvent(a);
        });
      });

    // Completes with the first event.
    public static Concurrent.Future<A> toFuture<A>(this IObservable<A> o) {
      Concurrent.Promise<A> promise;
      var f = Concurrent.Future<A>.async(out promise);
      Subscription sub = null;
      // If the observable emits during subscribe, sub is still null in the callback, so the check
      // after subscribe disposes it; tryComplete is used because more events may arrive before
      // disposal.
      sub = o.subscribe(a => {
        promise.tryComplete(a);
        sub?.Dispose();
      });
      if (f.isCompleted) sub.Dispose();
      return f;
    }
  }
}
