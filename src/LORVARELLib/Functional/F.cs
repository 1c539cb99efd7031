/*
 * Shared helpers of the functional library: unit, cached empty arrays, lazy values, Option and
 * tuple constructors, and doTry, which turns a thrown exception into a Try. LazyValImpl runs its
 * initializer on the first read of strict and keeps the result. lazyMap and asFuture build on
 * that, and asFuture polls every frame until the value has been forced.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public static partial class F {
    public static readonly Unit unit = Unit.instance;

    public static A[] emptyArray<A>() => EmptyArray<A>.instance;
    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyValImpl<A>(f);
    // A lazy value that is already there.
    public static LazyVal<A> lazyLift<A>(A a) {
      var lazy = new LazyValImpl<A>(() => a);
      // Forcing here makes isCompleted true at once, so asFuture takes its immediate path.
      _ = lazy.strict;
      return lazy;
    }
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => Option<A>.None;
    public static Option<A> opt<A>(A a) where A : class => a.opt();
    public static KeyValuePair<K, V> kv<K, V>(K key, V value) => new KeyValuePair<K, V>(key, value);
    public static bool and2(bool a, bool b) => a && b;

    // For a switch over an enum that got a value it doesn't know.
    public static A matchErr<A>(string paramName, string value) =>
      throw new ArgumentOutOfRangeException(paramName, value, $"Unknown {paramName} value");

    /// <summary>
    /// One cached zero-length array per element type, shared by all callers of emptyArray.
    /// </summary>
    static class EmptyArray<A> { public static readonly A[] instance = new A[0]; }

    public static readonly IDisposable emptyDisposable = Reactive.Subscription.empty;

    public static System.Collections.Immutable.ImmutableArray<A> iArrayFill<A>(int count, Fn<int, A> f) {
      // The builder's capacity equals count and the loop adds exactly count items, which
      // MoveToImmutable requires.
      var b = System.Collections.Immutable.ImmutableArray.CreateBuilder<A>(count);
      for (var i = 0; i < count; i++) b.Add(f(i));
      return b.MoveToImmutable();
    }

    public static Dictionary<K, V> dict<K, V>(params Tpl<K, V>[] pairs) {
      var d = new Dictionary<K, V>();
      // Dictionary.Add throws on a repeated key, so duplicate pairs fail instead of overwriting.
      foreach (var p in pairs) d.Add(p._1, p._2);
      return d;
    }

    public static Tpl<P1, P2> t<P1, P2>(P1 p1, P2 p2) => new Tpl<P1, P2>(p1, p2);
    public static Tpl<P1, P2, P3> t<P1, P2, P3>(P1 p1, P2 p2, P3 p3) => new Tpl<P1, P2, P3>(p1, p2, p3);

    public static Try<A> doTry<A>(Fn<A> f) {
      // Catches every exception type, so any failure in f becomes an error Try.
      try { return new Try<A>(f()); }
      catch (Exception e) { return new Try<A>(e); }
    }

    public static Try<Unit> doTry(Action a) => doTry(() => { a(); return unit; });

    // Throws e; usable where a value of type A is expected.
    public static A throws<A>(Exception e) => throw e;
  }

  public struct Unit {
    public static readonly Unit instance = new Unit();
    public override string ToString() => "Unit";
  }

  public interface LazyVal<out A> {
    bool isCompleted { get; }
    A strict { get; }
    // The same as strict, in the older callers' form.
    A value { get; }
  }

  public static class LazyValExts {
    // Lazy too: f runs when the result is first forced.
    public static LazyVal<B> lazyMap<A, B>(this LazyVal<A> lazy, Fn<A, B> f) => F.lazy(() => f(lazy.strict));

    // Completes once the value has been forced.
    public static Concurrent.Future<A> asFuture<A>(this LazyVal<A> lazy) {
      if (lazy.isCompleted) return Concurrent.Future.successful(lazy.strict);
      var f = Concurrent.Future<A>.unfulfilled;
      Concurrent.ASync.EveryFrame(() => {
        // Keeps the per-frame callback going while the value is pending; after completing the
        // future it returns false.
        if (!lazy.isCompleted) return true;
        f.tryComplete(lazy.strict);
        return false;
      });
      return f;
    }
  }

  class LazyValImpl<A> : LazyVal<A> {
    Fn<A> initializer;
    A obj;

    public LazyValImpl(Fn<A> initializer) { this.initializer = initializer; }

    public bool isCompleted => initializer == null;
    public A value => strict;

    /// <summary>
    /// If the initializer throws, it stays set, and the next read of strict runs it again.
    /// </summary>
    public A strict { get {
      if (initializer != null) {
        obj = initializer();
        initializer = null;
      }
      return obj;
    } }
  }
}
