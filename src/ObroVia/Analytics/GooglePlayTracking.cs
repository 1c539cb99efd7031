/*
 * Builds Google Play tracking parameters: dataString joins the product and source as utm pairs,
 * and queryStringPart percent-escapes that whole string as the value of one referrer parameter.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>Utilities to get Google Play analytics parameters.</summary>
  public static class GooglePlayTracking {
    [Pure] public static string dataString(String productShortName, string fromSource) =>
      $"utm_source={productShortName.s()}&utm_medium={fromSource.s()}";

    [Pure] public static string queryStringPart(String productShortName, string fromSource) => 
      $"referrer={Uri.EscapeDataString(dataString(productShortName, fromSource)).s()}";
  }
}
