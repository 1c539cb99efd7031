using System;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELLib.Reactive {
  // An observable that has a current value and emits it to each new subscriber.
  public interface IRxVal<out A> : IObservable<A>, Val<A> {}

  public interface IRxRef<A> : IRxVal<A> {
    new A value { get; set; }
  }

  public class RxRef<A> : IRxRef<A> {
    readonly Subject<A> subject = new Subject<A>();
    A _value;

    public RxRef(A value) { _value = value; }

    public A value {
      get { return _value; }
      set {
        if (Equals(_value, value)) return;
        _value = value;
        subject.push(value);
      }
    }

    public Subscription subscribe(Act<A> onEvent) {
      var sub = subject.subscribe(onEvent);
      onEvent(_value);
      return sub;
    }
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }

  public static class RxVal {
    public static IRxVal<A> cached<A>(A value) => new RxRef<A>(value);
  }
}
