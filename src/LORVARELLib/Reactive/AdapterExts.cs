using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public static class ObservableAdapterExts {
    // Passes an event only when it differs from the one passed before it.
    public static IObservable<A> changedValues<A>(this IObservable<A> o) => new ChangedValues<A>(o);

    class ChangedValues<A> : IObservable<A> {
      readonly IObservable<A> source;

      public ChangedValues(IObservable<A> source) { this.source = source; }

      public Subscription subscribe(Act<A> onEvent) {
        var last = Option<A>.None;
        return source.subscribe(a => {
          if (last.isSome && EqualityComparer<A>.Default.Equals(last.get, a)) return;
          last = a.some();
          onEvent(a);
        });
      }
    }
  }
}
