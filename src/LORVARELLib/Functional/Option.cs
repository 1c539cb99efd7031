/*
 * Option holds zero or one value and doubles as a sequence of that size, so LINQ, foreach and
 * SelectMany treat None as empty. isSome alone decides presence, so a default Option is None and
 * Some(null) is still Some. OptionExts and Some build values, and opt wraps a reference, giving
 * None for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Option<A> : IEnumerable<A> {
    public static readonly Option<A> None = new Option<A>();

    readonly A value;
    public readonly bool isSome;

    public Option(A value) {
      this.value = value;
      isSome = true;
    }

    public bool isNone => !isSome;
    public Option<A> none => None;
    /// <summary>
    /// Throws on None; check isSome first or use getOrElse, fold or map.
    /// </summary>
    public A get => isSome ? value : throw new InvalidOperationException("#get on None");

    public A getOrElse(A orElse) => isSome ? value : orElse;
    public A getOrNull() => isSome ? value : default(A);
    public A getOrElse(Fn<A> orElse) => isSome ? value : orElse();
    public A __unsafeGetValue => value;
    /// <summary>
    /// alternative runs only when this is None.
    /// </summary>
    public Option<A> orElse(Fn<Option<A>> alternative) => isSome ? this : alternative();
    public Option<A> filter(Fn<A, bool> predicate) => isSome && predicate(value) ? this : None;
    public Option<A> filter(bool keep) => keep ? this : None;
    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public B fold<B>(Fn<B> ifEmpty, Fn<A, B> ifNonEmpty) => isSome ? ifNonEmpty(value) : ifEmpty();
    public B fold<B>(B ifEmpty, Fn<A, B> ifNonEmpty) => isSome ? ifNonEmpty(value) : ifEmpty;
    public bool exists(Fn<A, bool> predicate) => isSome && predicate(value);
    /// <summary>
    /// Some only when both sides are Some: Some(1) zipped with Some("x") gives Some((1, x)), and a
    /// None on either side gives None.
    /// </summary>
    public Option<Tpl<A, B>> zip<B>(Option<B> other) => isSome && other.isSome ? new Tpl<A, B>(value, other.value).some() : Option<Tpl<A, B>>.None;

    public void each(Act<A> f) { if (isSome) f(value); }

    public void voidFold(Action ifEmpty, Act<A> ifNonEmpty) {
      if (isSome) ifNonEmpty(value); else ifEmpty();
    }

    public Either<L, A> toRight<L>(L left) => isSome ? new Either<L, A>(value) : new Either<L, A>(left);

    // `a || b` is a when it is Some, else b.
    public static Option<A> operator |(Option<A> a, Option<A> b) => a.isSome ? a : b;
    /// <summary>
    /// Together with operator |, these let C# evaluate a || b to a when a is Some, without
    /// evaluating b.
    /// </summary>
    public static bool operator true(Option<A> o) => o.isSome;
    public static bool operator false(Option<A> o) => o.isNone;

    public IEnumerator<A> GetEnumerator() { if (isSome) yield return value; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Two Nones are equal whatever their stored value; Somes compare their values with the default
    /// comparer.
    /// </summary>
    public override bool Equals(object obj) =>
      obj is Option<A> o && o.isSome == isSome && (isNone || EqualityComparer<A>.Default.Equals(value, o.value));
    /// <summary>
    /// None hashes to 0, which keeps the hash consistent with all Nones being equal.
    /// </summary>
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) : 0;

    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public static class Some {
    public static Option<A> a<A>(A a) => new Option<A>(a);
  }

  public static class OptionExts {
    public static Option<A> some<A>(this A a) => new Option<A>(a);
    public static Option<A> opt<A>(this A a) where A : class => a == null ? Option<A>.None : new Option<A>(a);
    public static Option<A> opt<A>(this bool condition, A a) => condition ? new Option<A>(a) : Option<A>.None;
    public static Option<A> opt<A>(this bool condition, Fn<A> a) => condition ? new Option<A>(a()) : Option<A>.None;
    public static IEnumerable<A> asEnum<A>(this Option<A> opt) => opt;

    /// <summary>
    /// Some(None) and None both flatten to None.
    /// </summary>
    public static Option<A> flatten<A>(this Option<Option<A>> opt) => opt.isSome ? opt.get : Option<A>.None;
  }
}
