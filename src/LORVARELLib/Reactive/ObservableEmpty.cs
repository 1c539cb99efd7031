using System;

namespace com.beltelor.LORVARELLib.Reactive {
  // Partial: other files may add their own observables (e.g. everyFrame) to the same class.
  public static partial class Observable {
    class Empty<A> : IObservable<A> {
      public static readonly Empty<A> instance = new Empty<A>();
      public Subscription subscribe(Act<A> onEvent) => new Subscription(() => {});
    }

    // Never emits.
    public static IObservable<A> empty<A>() => Empty<A>.instance;
  }
}
