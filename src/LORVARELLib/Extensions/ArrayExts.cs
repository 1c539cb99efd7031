/*
 * Extension helpers over arrays, lists, dictionaries, sequences and strings, which return Option
 * where a value may be absent. random and Shuffle draw from UnityEngine.Random's shared generator,
 * and getOrUpdate fills a dictionary on first lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class ArrayExts {
    public static B[] map<A, B>(this A[] source, Fn<A, B> mapper) {
      var target = new B[source.Length];
      for (var i = 0; i < source.Length; i++) target[i] = mapper(source[i]);
      return target;
    }

    public static bool nonEmpty<A>(this A[] arr) => arr.Length != 0;

  }

  public static class IListExts {
    /// <summary>
    /// UnityEngine.Random.Range with ints excludes the maximum, so the index runs from 0 to Count -
    /// 1. An empty list gives None.
    /// </summary>
    public static Option<A> random<A>(this IList<A> list) =>
      list.Count == 0 ? Option<A>.None : list[UnityEngine.Random.Range(0, list.Count)].some();
  }

  public static class IEnumerableExts {
    public static IEnumerable<A> Yield<A>(this A a) { yield return a; }
  }

  public static class CollectionExts {
    public static bool isEmpty<A>(this ICollection<A> c) => c.Count == 0;
    public static bool nonEmpty<A>(this ICollection<A> c) => c.Count != 0;

    public static void Shuffle<A>(this IList<A> list) {
      // Fisher–Yates shuffle in place: walking down from the end, each position swaps with a
      // random index from 0 up to itself, inclusive.
      for (var i = list.Count - 1; i > 0; i--) {
        var j = UnityEngine.Random.Range(0, i + 1);
        var tmp = list[i];
        list[i] = list[j];
        list[j] = tmp;
      }
    }

    /// <summary>
    /// ifMissing runs only when the key is absent, and its result is stored before it is returned.
    /// </summary>
    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> ifMissing) {
      V value;
      if (dict.TryGetValue(key, out value)) return value;
      value = ifMissing();
      dict.Add(key, value);
      return value;
    }
  }

  public static class EnumerableExts {
    public static Option<A> find<A>(this IEnumerable<A> e, Fn<A, bool> predicate) {
      foreach (var a in e) if (predicate(a)) return a.some();
      return Option<A>.None;
    }

    // The values of the items that the function gives Some for.
    public static IEnumerable<B> collect<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      // An Option enumerates as zero or one values, so items that give None are skipped.
      foreach (var a in e) foreach (var b in f(a)) yield return b;
    }

    public static B[] ToArray<A, B>(this ICollection<A> c, Fn<A, B> f) {
      var arr = new B[c.Count];
      var i = 0;
      // The array is sized by Count, so the collection must yield exactly Count items.
      foreach (var a in c) arr[i++] = f(a);
      return arr;
    }

    /// <summary>
    /// Both null and "" give None.
    /// </summary>
    public static Option<string> nonEmptyOpt(this string s) => string.IsNullOrEmpty(s) ? Option<string>.None : s.some();

    public static ImmutableArray<B> map<A, B>(this ImmutableArray<A> arr, Fn<A, B> f) => arr.Select(a => f(a)).ToImmutableArray();

    public static ImmutableArray<A>.Builder addAnd<A>(this ImmutableArray<A>.Builder b, A a) {
      b.Add(a);
      return b;
    }

    public static ImmutableArray<A>.Builder addOptAnd<A>(this ImmutableArray<A>.Builder b, Option<A> a) {
      foreach (var x in a) b.Add(x);
      return b;
    }

    public static ImmutableArray<A>.Builder addRangeAnd<A>(this ImmutableArray<A>.Builder b, IEnumerable<A> items) {
      b.AddRange(items);
      return b;
    }

    /// <summary>
    /// Unlike isNullOrEmpty, this throws on a null string, since Length is read.
    /// </summary>
    public static bool isEmpty(this string s) => s.Length == 0;
    public static bool isNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
    public static bool nonEmpty(this string s) => s.Length != 0;
  }
}
