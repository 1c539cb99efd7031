using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class ArrayExts {
    public static B[] map<A, B>(this A[] source, Fn<A, B> mapper) {
      var target = new B[source.Length];
      for (var i = 0; i < source.Length; i++) target[i] = mapper(source[i]);
      return target;
    }

    public static bool nonEmpty<A>(this A[] arr) => arr.Length != 0;

    public static Option<A> random<A>(this IList<A> list) =>
      list.Count == 0 ? Option<A>.None : list[UnityEngine.Random.Range(0, list.Count)].some();
  }

  public static class CollectionExts {
    public static bool isEmpty<A>(this ICollection<A> c) => c.Count == 0;

    public static void Shuffle<A>(this IList<A> list) {
      for (var i = list.Count - 1; i > 0; i--) {
        var j = UnityEngine.Random.Range(0, i + 1);
        var tmp = list[i];
        list[i] = list[j];
        list[j] = tmp;
      }
    }

    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> ifMissing) {
      V value;
      if (dict.TryGetValue(key, out value)) return value;
      value = ifMissing();
      dict.Add(key, value);
      return value;
    }
  }

  public static class AnyExts {
    public static void forSideEffects<A>(this A any) {}
  }
}
