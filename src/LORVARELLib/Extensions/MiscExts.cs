using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class DictionaryExts {
    public static IDictionary<K, V> addAnd<K, V>(this IDictionary<K, V> dict, K key, V value) {
      dict.Add(key, value);
      return dict;
    }

    public static IDictionary<K, V> addOptAnd<K, V>(this IDictionary<K, V> dict, K key, Option<V> value) {
      foreach (var v in value) dict.Add(key, v);
      return dict;
    }

    public static Dictionary<K, V> toDict<A, K, V>(this IEnumerable<A> source, Fn<A, K> key, Fn<A, V> value) =>
      source.ToDictionary(a => key(a), a => value(a));
  }

  public static class StringExts {
    public static string toBase64(this string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    public static string mkString<A>(this IEnumerable<A> e, string separator, string start = "", string end = "") =>
      start + string.Join(separator, e) + end;

    public static string mkStringEnum<A>(this IEnumerable<A> e, string separator = ", ", string start = "[", string end = "]") =>
      e.mkString(separator, start, end);

    public static string asDebugString(this object o) =>
      o == null ? "null" : o is string s ? s : o is System.Collections.IEnumerable e ? e.Cast<object>().mkStringEnum() : o.ToString();
  }

  public static class ImmutableArrayExts {
    // The array behind it, without a copy.
    public static A[] internalArray<A>(this ImmutableArray<A> arr) => ImmutableCollectionsMarshal.AsArray(arr);
  }

  public static class DateTimeExts {
    // Whole seconds that passed since the given time.
    public static long secondsFromNow(this DateTime dt) => (long) (DateTime.Now - dt).TotalSeconds;
  }

  public static class TextureFormatExts {
    public static bool isSupported(this TextureFormat format) => SystemInfo.SupportsTextureFormat(format);
  }
}
