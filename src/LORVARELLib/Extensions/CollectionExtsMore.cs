/*
 * Extension helpers that turn dictionary lookups and sequence searches into Option results instead
 * of exceptions or sentinel values. The lookups, getAndRemove, indexWhere, minBy, max and
 * randomElementByWeight all return None when nothing fits, so callers branch with Option's map,
 * fold or getOrElse. Comparable supplies the int order that minBy and max take as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class DictionaryGetExts {
    public static Option<V> get<K, V>(this IReadOnlyDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;
    /// <summary>
    /// Dictionary implements both IDictionary and IReadOnlyDictionary, so without this overload a
    /// call on a Dictionary would match two extensions; the cast picks the read-only one.
    /// </summary>
    public static Option<V> get<K, V>(this Dictionary<K, V> dict, K key) => ((IReadOnlyDictionary<K, V>) dict).get(key);
    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;

    // The value, which must be there.
    public static V a<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"Key {key} not found");

    /// <summary>
    /// Removes only when the key is present; on None the dictionary is left untouched.
    /// </summary>
    public static Option<V> getAndRemove<K, V>(this IDictionary<K, V> dict, K key) {
      if (!dict.TryGetValue(key, out var v)) return Option<V>.None;
      dict.Remove(key);
      return v.some();
    }

    /// <summary>
    /// Wraps rather than copies, so later changes to dict show through the result.
    /// </summary>
    public static IReadOnlyDictionary<K, V> asReadOnly<K, V>(this IDictionary<K, V> dict) => new ReadOnlyDictionary<K, V>(dict);
  }

  // Orders for minBy and max.
  public static class Comparable {
    public static readonly IComparer<int> integer = Comparer<int>.Default;
  }

  public static class SeqExts {
    public static Option<int> indexWhere<A>(this IList<A> list, Fn<A, bool> predicate) {
      for (var i = 0; i < list.Count; i++) if (predicate(list[i])) return i.some();
      return Option<int>.None;
    }

    /// <summary>
    /// Calls f on both the candidate and the current best at each step. Because the test is
    /// strictly less than, ties keep the earlier element; an empty sequence gives None.
    /// </summary>
    public static Option<A> minBy<A, B>(this IEnumerable<A> e, IComparer<B> comparer, Fn<A, B> f) {
      var found = Option<A>.None;
      foreach (var a in e)
        if (found.isNone || comparer.Compare(f(a), f(found.get)) < 0) found = a.some();
      return found;
    }

    public static IEnumerable<A> flatten<A>(this IEnumerable<IEnumerable<A>> e) => e.SelectMany(a => a);
    public static IEnumerable<A> flatten<A>(this IEnumerable<Option<A>> e) => e.SelectMany(a => a);

    // Picks an element with a chance in proportion to its weight.
    public static Option<A> randomElementByWeight<A>(this IList<A> list, Fn<A, float> weight) {
      var total = list.Sum(a => weight(a));
      if (list.Count == 0 || total <= 0) return Option<A>.None;
      // Worked example: weights 1 and 3 give a total of 4. A roll of 2.5 becomes 1.5 after the
      // first element and -1.5 after the second, so the second element is picked.
      var roll = UnityEngine.Random.Range(0f, total);
      foreach (var a in list) {
        roll -= weight(a);
        if (roll <= 0) return a.some();
      }
      // Reached when float rounding leaves roll just above zero after the last subtraction; the
      // last element is taken then.
      return list[list.Count - 1].some();
    }

    // The builder's items, whether or not it was filled to its capacity.
    public static ImmutableArray<A> MoveToImmutableSafe<A>(this ImmutableArray<A>.Builder b) =>
      b.Capacity == b.Count ? b.MoveToImmutable() : b.ToImmutable();

    public static B upcast<A, B>(this A a) where A : B => a;

    /// <summary>
    /// The test is strictly greater than, so among equal maxima the first one wins.
    /// </summary>
    public static Option<A> max<A>(this IEnumerable<A> e, IComparer<A> comparer) {
      var found = Option<A>.None;
      foreach (var a in e) if (found.isNone || comparer.Compare(a, found.get) > 0) found = a.some();
      return found;
    }

    public static Option<NonEmpty<ImmutableList<A>>> toNonEmpty<A>(this ImmutableList<A> list) => NonEmpty.a(list);
    public static Option<NonEmpty<ImmutableArray<A>>> toNonEmpty<A>(this ImmutableArray<A> arr) => NonEmpty.a(arr);

    // Serialized bytes as an array (they are one already).
    public static A[] toArray<A>(this A[] arr) => arr;
  }
}
