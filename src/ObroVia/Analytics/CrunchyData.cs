/*
 * Holds one Crunchy event: a type string plus ordered lists of query and post key-value pairs. The
 * shorter constructors leave postParams empty. newBuilder gives a mutable builder for assembling
 * such lists.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Functional.F;
using com.beltelor.LORVARELLib.Reactive;
using System.Collections.Generic;
using System.Security.Cryptography;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.ObroVia.Analytics {
  public struct CrunchyData {
    /// <summary>
    /// One shared empty array, used wherever an event has no params.
    /// </summary>
    public static readonly ImmutableArray<KeyValuePair<string, string>> emptyParams =
      ImmutableArray<KeyValuePair<string, string>>.Empty;
    public readonly string type;
    public readonly ImmutableArray<KeyValuePair<string, string>> queryParams;
    public readonly ImmutableArray<KeyValuePair<string, string>> postParams;

    public static ImmutableArray<KeyValuePair<string, string>>.Builder newBuilder() => ImmutableArray.CreateBuilder<KeyValuePair<string, string>>();

    public CrunchyData(
      string type, ImmutableArray<KeyValuePair<string, string>> queryParams, 
      ImmutableArray<KeyValuePair<string, string>> postParams
    ) {
      this.type = type;
      this.queryParams = queryParams;
      this.postParams = postParams;
    }

    /// <summary>
    /// Copies the dictionary's pairs, in its enumeration order, into queryParams; postParams stays
    /// empty.
    /// </summary>
    public CrunchyData(string type, IDictionary<string, string> dict) 
    : this(type, ImmutableArray.CreateRange(dict)) { }

    public CrunchyData(string type, ImmutableArray<KeyValuePair<string, string>> queryParams) : this(type, queryParams, emptyParams) { }
  }
}
