using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Reactive {
  // A subject that keeps every pushed value and replays them, in order, to each new subscriber.
  public class ReplaySubject<A> : ISubject<A> {
    readonly List<A> values = new List<A>();
    readonly Subject<A> subject = new Subject<A>();

    // Values pushed while replaying are replayed too, so the order holds.
    public Subscription subscribe(Act<A> onEvent) {
      for (var i = 0; i < values.Count; i++) onEvent(values[i]);
      return subject.subscribe(onEvent);
    }

    public void push(A value) {
      values.Add(value);
      subject.push(value);
    }
  }
}
