/*
 * Appending returns the builder itself, so calls can be chained. The build method appends the
 * pairs in enumeration order and keeps duplicate keys as separate pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace com.beltelor.LORVARELLib.Net {
  // Builds a URL query string: key=value pairs, escaped and joined by '&'.
  public class QueryString {
    readonly StringBuilder sb = new StringBuilder();

    public static QueryString build(IEnumerable<KeyValuePair<string, string>> pairs) {
      var qs = new QueryString();
      foreach (var kv in pairs) qs.append(kv.Key, kv.Value);
      return qs;
    }

    public QueryString append(string key, string value) {
      if (sb.Length != 0) sb.Append('&');
      // A null value gives "key=". For example, ("a b", "x&y") becomes "a%20b=x%26y". A null key
      // reaches Uri.EscapeDataString, which throws ArgumentNullException.
      sb.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
      return this;
    }

    public string queryString => sb.ToString();

    public override string ToString() => queryString;
  }
}
