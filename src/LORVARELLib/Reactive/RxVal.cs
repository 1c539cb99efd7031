using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.LORVARELLib.Reactive {
  // An observable that has a current value and emits it to each new subscriber.
  public interface IRxVal<out A> : IObservable<A>, Val<A> {}

  public interface IRxRef<A> : IRxVal<A>, Ref<A> {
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
    public static IRxRef<A> a<A>(A initial) => new RxRef<A>(initial);
  }

  public static class RxVal {
    public static IRxVal<A> cached<A>(A value) => new RxRef<A>(value);
    // A value that never changes.
    public static IRxVal<A> a<A>(A value) => cached(value);

    public static IRxVal<A> asVal<A>(this IRxRef<A> r) => r;

    public static IRxVal<B> map<A, B>(this IRxVal<A> v, Fn<A, B> f) => v.flatMap(a => cached(f(a)));

    // The value of the inner val that the current value picks, following both.
    public static IRxVal<B> flatMap<A, B>(this IRxVal<A> v, Fn<A, IRxVal<B>> f) {
      var result = new RxRef<B>(f(v.value).value);
      Subscription inner = Subscription.empty;
      v.subscribe(a => {
        inner.Dispose();
        inner = f(a).subscribe(b => result.value = b);
      });
      return result;
    }

    // The function of all the current values, updated when any of them changes.
    public static IRxVal<B> traverse<A, B>(this IEnumerable<IRxVal<A>> vals, Fn<IEnumerable<A>, B> f) {
      var list = vals.ToList();
      var result = new RxRef<B>(f(list.Select(v => v.value)));
      foreach (var v in list) v.subscribe(_ => result.value = f(list.Select(x => x.value)));
      return result;
    }

    // The function of both current values, updated when either changes.
    public static IRxVal<C> zip<A, B, C>(this IRxVal<A> a, IRxVal<B> b, Fn<A, B, C> f) {
      var result = new RxRef<C>(f(a.value, b.value));
      a.subscribe(_ => result.value = f(a.value, b.value));
      b.subscribe(_ => result.value = f(a.value, b.value));
      return result;
    }

    public static IRxVal<bool> anyOf(this IEnumerable<IRxVal<bool>> vals) => vals.traverse(all => all.Any(b => b));
  }
}
