/*
 * Holds a hit's campaign fields and builds them from an install-referrer query string.
 * fromQueryString splits the string on '&', URL-decodes each key and value into a dictionary, then
 * reads the utm_* keys into the matching campaign fields and keeps the whole input in raw. Absent
 * or empty values become None.
 */
using System.Collections.Generic;
using System.Net;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  // Campaign data of a hit, as in the measurement protocol: dr, cn, cs, cm, ck, cc, ci.
  public struct GAReferrer {
    /// <summary>
    /// fromQueryString stores its whole input here, before any splitting or decoding.
    /// </summary>
    public readonly string raw;
    public readonly Option<string>
      documentReferrer, campaignName, campaignSource, campaignMedium,
      campaignKeyword, campaignContent, campaignId;

    public GAReferrer(
      string raw,
      Option<string> documentReferrer = default, Option<string> campaignName = default,
      Option<string> campaignSource = default, Option<string> campaignMedium = default,
      Option<string> campaignKeyword = default, Option<string> campaignContent = default,
      Option<string> campaignId = default
    ) {
      this.raw = raw;
      this.documentReferrer = documentReferrer;
      this.campaignName = campaignName;
      this.campaignSource = campaignSource;
      this.campaignMedium = campaignMedium;
      this.campaignKeyword = campaignKeyword;
      this.campaignContent = campaignContent;
      this.campaignId = campaignId;
    }

    // Parses an install referrer like "utm_source=google&utm_medium=cpc&utm_campaign=name".
    public static GAReferrer fromQueryString(string queryString) {
      // Later duplicates of a key overwrite earlier ones: "a=1&a=2" leaves a = "2".
      var values = new Dictionary<string, string>();
      foreach (var pair in queryString.Split('&')) {
        var eq = pair.IndexOf('=');
        // Pairs with no '=' are skipped; only the first '=' splits, so "k=a=b" gives k = "a=b".
        if (eq < 0) continue;
        values[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
      }
      // An empty value, as in "utm_term=", counts as absent, the same as a missing key.
      Option<string> get(string key) =>
        values.TryGetValue(key, out var value) && value.Length != 0 ? value.some() : Option<string>.None;

      // dr wins when both it and referrer are present and non-empty; referrer is read only when dr
      // is None.
      var documentReferrer = get("dr");
      return new GAReferrer(
        queryString,
        documentReferrer: documentReferrer.isSome ? documentReferrer : get("referrer"),
        campaignName: get("utm_campaign"),
        campaignSource: get("utm_source"),
        campaignMedium: get("utm_medium"),
        campaignKeyword: get("utm_term"),
        campaignContent: get("utm_content"),
        campaignId: get("utm_id")
      );
    }

    public override string ToString() =>
      $"{nameof(GAReferrer)}[" +
      $"{nameof(raw)}: {raw}, " +
      $"{nameof(documentReferrer)}: {documentReferrer}, " +
      $"{nameof(campaignName)}: {campaignName}, " +
      $"{nameof(campaignSource)}: {campaignSource}, " +
      $"{nameof(campaignMedium)}: {campaignMedium}, " +
      $"{nameof(campaignKeyword)}: {campaignKeyword}, " +
      $"{nameof(campaignContent)}: {campaignContent}, " +
      $"{nameof(campaignId)}: {campaignId}" +
      "]";
  }
}
