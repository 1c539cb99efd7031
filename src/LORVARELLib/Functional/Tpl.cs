/*
 * Value tuples of two and three items, and NonEmpty, a wrapper that the NonEmpty factories build
 * only around collections with at least one element. Tpl<P1, P2> compares item by item and can be
 * deconstructed into locals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Tpl<P1, P2> : IEquatable<Tpl<P1, P2>> {
    public readonly P1 _1;
    public readonly P2 _2;

    public Tpl(P1 p1, P2 p2) {
      _1 = p1;
      _2 = p2;
    }

    public bool Equals(Tpl<P1, P2> other) =>
      EqualityComparer<P1>.Default.Equals(_1, other._1) && EqualityComparer<P2>.Default.Equals(_2, other._2);
    public override bool Equals(object obj) => obj is Tpl<P1, P2> t && Equals(t);
    public override int GetHashCode() {
      unchecked {
        // Multiplying the first hash by 397 before the xor makes (a, b) and (b, a) hash
        // differently in most cases; unchecked lets the product wrap instead of throwing.
        return (EqualityComparer<P1>.Default.GetHashCode(_1) * 397) ^ EqualityComparer<P2>.Default.GetHashCode(_2);
      }
    }
    public override string ToString() => $"({_1}, {_2})";

    // Maps both items at once.
    public R smap<R>(Fn<P1, P2, R> f) => f(_1, _2);
    public void Deconstruct(out P1 p1, out P2 p2) { p1 = _1; p2 = _2; }
  }

  public struct Tpl<P1, P2, P3> {
    public readonly P1 _1;
    public readonly P2 _2;
    public readonly P3 _3;

    public Tpl(P1 p1, P2 p2, P3 p3) {
      _1 = p1;
      _2 = p2;
      _3 = p3;
    }

    public override string ToString() => $"({_1}, {_2}, {_3})";
  }

  // A collection that has at least one element.
  public struct NonEmpty<A> {
    public readonly A a;
    /// <summary>
    /// The constructor is internal, so code outside the library gets a NonEmpty only through the
    /// checks in NonEmpty.a or array.
    /// </summary>
    internal NonEmpty(A a) { this.a = a; }
    public override string ToString() => $"NonEmpty({a})";
  }

  public static class NonEmpty {
    public static Option<NonEmpty<ImmutableList<A>>> a<A>(ImmutableList<A> list) =>
      list.IsEmpty ? Option<NonEmpty<ImmutableList<A>>>.None : new NonEmpty<ImmutableList<A>>(list).some();
    public static Option<NonEmpty<ImmutableArray<A>>> a<A>(ImmutableArray<A> arr) =>
      arr.IsEmpty ? Option<NonEmpty<ImmutableArray<A>>>.None : new NonEmpty<ImmutableArray<A>>(arr).some();
    /// <summary>
    /// first guarantees at least one element whatever rest holds.
    /// </summary>
    public static NonEmpty<ImmutableArray<A>> array<A>(A first, params A[] rest) =>
      new NonEmpty<ImmutableArray<A>>(ImmutableArray.Create(first).AddRange(rest));
  }
}
