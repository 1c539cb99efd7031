/*
 * Small extensions for dictionaries and sequences, string building and parsing, time conversion
 * and texture support checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class DictionaryExts {
    /// <summary>
    /// With a Dictionary, Add throws for a key already present; returning the dictionary lets calls
    /// chain.
    /// </summary>
    public static IDictionary<K, V> addAnd<K, V>(this IDictionary<K, V> dict, K key, V value) {
      dict.Add(key, value);
      return dict;
    }

    /// <summary>
    /// Adds only when the option is Some; None leaves the dictionary unchanged.
    /// </summary>
    public static IDictionary<K, V> addOptAnd<K, V>(this IDictionary<K, V> dict, K key, Option<V> value) {
      foreach (var v in value) dict.Add(key, v);
      return dict;
    }

    /// <summary>
    /// ToDictionary throws on a duplicate key.
    /// </summary>
    public static Dictionary<K, V> toDict<A, K, V>(this IEnumerable<A> source, Fn<A, K> key, Fn<A, V> value) =>
      source.ToDictionary(a => key(a), a => value(a));

    public static Dictionary<K, V> toDict<K, V>(this IEnumerable<KeyValuePair<K, V>> source) =>
      source.ToDictionary(kv => kv.Key, kv => kv.Value);

    // The first Some that f gives.
    public static Option<B> collectFirst<A, B>(this IEnumerable<A> source, Fn<A, Option<B>> f) {
      // Stops at the first Some, so f isn't called on later items; an empty source gives None.
      foreach (var a in source) { var b = f(a); if (b.isSome) return b; }
      return Option<B>.None;
    }

    public static HashSet<A> toHashSet<A>(this IEnumerable<A> source) => new HashSet<A>(source);
  }

  public static class StringExts {
    public static string toBase64(this string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// E.g. 1, 2, 3 with ", ", "[" and "]" gives "[1, 2, 3]".
    /// </summary>
    public static string mkString<A>(this IEnumerable<A> e, string separator, string start = "", string end = "") =>
      start + string.Join(separator, e) + end;

    public static string mkString<A>(this IEnumerable<A> e, char separator) => string.Join(separator.ToString(), e);

    // The first n characters at most.
    public static string trimTo(this string s, int n) => s.Length > n ? s.Substring(0, n) : s;

    public static string mkStringEnum<A>(this IEnumerable<A> e, string separator = ", ", string start = "[", string end = "]") =>
      e.mkString(separator, start, end);

    /// <summary>
    /// Strings are checked before IEnumerable, since a string is a sequence of chars and would
    /// otherwise print as "[a, b]"; items inside a collection use their own ToString.
    /// </summary>
    public static string asDebugString(this object o, bool includeBrackets = true) =>
      o == null ? "null" : o is string s ? s : o is System.Collections.IEnumerable e
        ? e.Cast<object>().mkString(", ", includeBrackets ? "[" : "", includeBrackets ? "]" : "") : o.ToString();

    /// <summary>
    /// Invariant culture with NumberStyles.Integer: surrounding whitespace and a sign are accepted,
    /// while "1.5" or a value past the int range gives the error message.
    /// </summary>
    public static Either<string, int> parseInt(this string s) =>
      int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
        ? new Either<string, int>(i)
        : new Either<string, int>($"Can't parse '{s}' as int");
  }

  public static class ImmutableArrayExts {
    // Its items in a plain array.
    public static A[] internalArray<A>(this ImmutableArray<A> arr) => arr.ToArray();
  }

  public static class DateTimeExts {
    // Whole seconds that passed since the given time.
    public static long secondsFromNow(this DateTime dt) => (long) (DateTime.UtcNow - dt.ToUniversalTime()).TotalSeconds;
    /// <summary>
    /// Throws ArgumentOutOfRangeException outside DateTimeOffset's range; the result has UTC kind.
    /// </summary>
    public static DateTime fromUnixTimestampInMilliseconds(this long milliseconds) =>
      DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
  }

  public static class TextureFormatExts {
    public static bool isSupported(this TextureFormat format) => SystemInfo.SupportsTextureFormat(format);
  }
}
