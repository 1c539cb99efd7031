/*
 * Turns a CrunchyData event into a signed HTTP request. CrunchyParams holds app and user context.
 * build merges that context with the event's query params into a URL and derives an auth key from
 * the version, the query string and the app name. send then posts the event's postParams with that
 * key in a header.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using static com.beltelor.ObroVia.AdNetworks.AdNetwork_;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Functional.F;
using System;
using System.Collections.Immutable;
using System.Security.Cryptography;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Net;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public struct CrunchyVersion : IStr, IEquatable<CrunchyVersion> {
    /// <summary>
    /// A ready-made version 10.
    /// </summary>
    public static readonly CrunchyVersion default_ = new CrunchyVersion(10);

    public readonly uint version;

    public CrunchyVersion(uint version) {
      this.version = version;
    }

    public bool Equals(CrunchyVersion other) => version == other.version;

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is CrunchyVersion && Equals((CrunchyVersion) obj);
    }

    /// <summary>
    /// Equality and hashing look only at the number, so two versions built from 10 are equal and
    /// share a hash.
    /// </summary>
    public override int GetHashCode() => (int) version;

    public static bool operator ==(CrunchyVersion left, CrunchyVersion right) => left.Equals(right);
    public static bool operator !=(CrunchyVersion left, CrunchyVersion right) => !left.Equals(right);

    public override string ToString() => $"{nameof(CrunchyVersion)}({version})";

    /// <summary>
    /// Gives the bare number, for example 10, unlike ToString, which wraps it as
    /// CrunchyVersion(10).
    /// </summary>
    public string asString() => $"{version}";
  }

  public struct CrunchyParams {
    public readonly CrunchyVersion version;
    public readonly Url collectorUrl;
    public readonly string appName;
    public readonly string userId;
    public readonly Option<string> deviceCountryCode;
    public readonly Option<string> gameVariantName;
    public readonly Future<Option<string>> experimentName;
    /// <summary>
    /// Called once per build, so each request carries the screen that is current when it is built.
    /// </summary>
    public readonly Fn<CurrentScreenInfo> getCurrentScreenInfo;

    public CrunchyParams(
      CrunchyVersion version, Url collectorUrl, string appName, string userId,
      Option<string> deviceCountryCode, Option<string> gameVariantName,
      Future<Option<string>> experimentName, Fn<CurrentScreenInfo> getCurrentScreenInfo
    ) {
      this.version = version;
      this.collectorUrl = collectorUrl;
      this.appName = appName;
      this.userId = userId;
      this.deviceCountryCode = deviceCountryCode;
      this.gameVariantName = gameVariantName;
      this.experimentName = experimentName;
      this.getCurrentScreenInfo = getCurrentScreenInfo;
    }
  }

  public static class CrunchyHelpers {
    /// <summary>
    /// Formats an optional network as its name, or as no-fill when there is none.
    /// </summary>
    public static readonly Str<Option<AdNetwork>> networkOptStr = new Str.LambdaStr<Option<AdNetwork>>((Option<AdNetwork> o) =>
      o.fold("no-fill", (AdNetwork a) => a.name())
    );
  }

  public struct CrunchyRequest {
    public readonly Url url;
    public readonly CryptoHash authKey;
    public readonly ImmutableArray<KeyValuePair<string, string>> postData;

    public CrunchyRequest(Url url, CryptoHash authKey, ImmutableArray<KeyValuePair<string, string>> postData) {
      this.url = url;
      this.authKey = authKey;
      this.postData = postData;
    }

    public override string ToString() =>
      $"{nameof(CrunchyRequest)}[" +
      $"{url}, " +
      $"{nameof(authKey)}: {authKey}, " +
      $"{nameof(postData)}: {postData.mkStringEnum(", ", "[", "]")}" +
      "]";

    public WWW send() {
      var form = new WWWForm();
      // A fixed field keeps the form body non-empty even when postData has no pairs.
      form.AddField("PO", "ST");
      foreach (var kv in postData) form.AddField(kv.Key, kv.Value);

      var headers = form.headers;
      headers["X-Crunchy-Auth"] = Str.s(authKey);

      var bytes = form.data;
      return new WWW(Str.s(url), bytes, headers);
    }

    /// <summary>
    /// Query params keep this order. The event's own params come first, then crunchy_ver, app and
    /// user-id. Next come the optional game-variant, device-country and ab-test-name, then
    /// screen-name and one screen-data entry per item. For type ad-fetch, the URL is the collector
    /// URL joined with evt/ad-fetch? and that query string.
    /// </summary>
    public static CrunchyRequest build(CrunchyParams p, CrunchyData data) {
      var queryParams = QueryString.build(data.queryParams);
      queryParams.append("crunchy_ver", Str.s(p.version));
      queryParams.append("app", p.appName);
      queryParams.append("user-id", p.userId);

      foreach (var gameVariantName in p.gameVariantName)
        queryParams.append("game-variant", gameVariantName);

      foreach (var deviceCountryCode in p.deviceCountryCode)
        queryParams.append("device-country", deviceCountryCode);

      // The future's value is flattened, so at most one ab-test-name is added, and none when no
      // name is available at build time.
      foreach (var experimentName in p.experimentName.value.flatten())
        queryParams.append("ab-test-name", experimentName);

      var screenInfo = p.getCurrentScreenInfo();
      queryParams.append("screen-name", screenInfo.name);
      foreach (var dataItem in screenInfo.additionalData)
        queryParams.append("screen-data", dataItem);

      var queryString = queryParams.queryString;
      var url =
        p.collectorUrl / $"evt/{Str.s(data.type)}?{Str.s(queryString)}";
      // The signed string is version;query;salt=appName, for example 10;<query>;salt=game for
      // version 10 and app game. It is base64-encoded and then hashed with HmacMd5. postParams are
      // not part of it.
      var postDataString = $"{Str.s(p.version)};{Str.s(queryString)};salt={Str.s(p.appName)}";
      var authKey = CryptoHash
        .calculate(postDataString.toBase64(), CryptoHash.Kind.HmacMd5);
      // The request keeps only postParams from data, because the query params already live in the
      // URL.
      return new CrunchyRequest(url, authKey, data.postParams);
    }
  }
}
