/*
 * Fetches the remote game config: it builds one query string describing the build, device and
 * player, appends it to every configured URL and yields the first successful response. The same
 * key/value pairs also go into tags and extras that travel with each URL, so failures can be
 * logged with context. When no URL succeeds, the collected errors become a Failure that is logged
 * before it is returned. A no-op fetcher is also provided, whose future never completes.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Net;
using UnityEngine;
using F = com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.ObroVia.Configuration {
  /// <summary>
  /// The URLs to try, and whether each response must carry the expected organization header.
  /// </summary>
  public class LORVARELConfigFetcherUrls {
    public readonly ImmutableArray<Url> urls;
    public readonly bool checkServerHeaders;
    public LORVARELConfigFetcherUrls(ImmutableArray<Url> urls, bool checkServerHeaders) {
      this.urls = urls;
      this.checkServerHeaders = checkServerHeaders;
    }
  }

  public static class ITLPConfigFetcherExts {
    /// <summary>
    /// Fixes the config version to LORVARELConfig.cfgVer so callers supply only the per-call
    /// inputs.
    /// </summary>
    public static Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>
    fetchObroViaCfg(
      this ITLPConfigFetcher fetcher, Duration fetchTimeout, LORVARELConfigFetcherUrls urls,
      Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge, ILog log
    ) => fetcher.fetch(
      LORVARELConfig.cfgVer, deviceGeocoding, fetchTimeout, urls, playerAge, log
    );
  }

  /// <summary>
  /// Returns an unfulfilled future, so anything waiting on it never receives a result or an error.
  /// </summary>
  public class LORVARELConfigFetcherNoOp : ITLPConfigFetcher {
    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcherNoOp();
    LORVARELConfigFetcherNoOp() { }

    public Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration fetchTimeout,
      LORVARELConfigFetcherUrls urls, Option<Age> playerAge, ILog log
    ) => Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled;
  }

  public class LORVARELConfigFetcher : ITLPConfigFetcher {
    public static readonly ITLPConfigFetcher instance = new LORVARELConfigFetcher();
    LORVARELConfigFetcher() { }

    public Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration fetchTimeout,
      LORVARELConfigFetcherUrls urls, Option<Age> playerAge, ILog log
    ) {
      // Tags and extras both end up in the query string; they differ only in which log field they
      // fill.
      var qs = new QueryString();
      var tagsBuilder = ImmutableArray.CreateBuilder<Tpl<string, string>>();
      var extrasBuilder = ImmutableArray.CreateBuilder<Tpl<string, string>>();

      // Curried over the builder so one closure updates the shared query string and the chosen
      // list together, keeping URL and log context in step.
      Func<ImmutableArray<Tpl<string, string>>.Builder, Act<string, string>> curriedAddToBuilderAndQs =
        builder => (key, value) => {
          qs.append(key, value);
          builder.Add(F.t(key, value));
        };

      Act<string, string> addTag = curriedAddToBuilderAndQs(tagsBuilder);
      Act<string, string> addExtra = curriedAddToBuilderAndQs(extrasBuilder);

      addTag("game", GeneratedBuildInfo.productShortName);
      addTag("app-ver", ObroVia.appVersion);
      // Looping over an Option adds the tag only when a value is present; the device-country and
      // age tags below work the same way.
      foreach (var gameVariantName in GeneratedBuildInfo.gameVariantName)
        addTag("game-variant", gameVariantName);
      addTag("cfg-ver", cfgVer.value);
      addTag("build", Debug.isDebugBuild ? "debug" : "prod");

      foreach (var gr in deviceGeocoding) {
        addTag("device-country", gr.countryCode);
      }

      foreach (var age in playerAge) addTag("age", age.s());
      // Current ticks change on every call, so each request URL differs.
      addExtra("t", DateTime.Now.Ticks.s());
      addExtra("segment", ObroViaAnalytics.segment.value.s());
      // Read only after every pair is added; a pair added after this line would reach the logs but
      // not the URL.
      var fetchUrlQs = qs.queryString;

      var tags = tagsBuilder.MoveToImmutableSafe();
      var extras = extrasBuilder.MoveToImmutableSafe();

      // Each URL becomes "url?query", paired with the same tags and extras; a success is wrapped
      // with the URL used and any IP geocoding.
      return fetchConfig(
        fetchTimeout, urls.urls, urls.checkServerHeaders,
        url => new ConfigFetcher.UrlWithContext(
          new Uri($"{url.s()}?{fetchUrlQs.s()}"), tags, extras
        ),
        (cfg, fetchUrls, ipGeocoding) =>
          new ConfigJsonWithURLAndCfgVer(
            new ConfigJsonWithURL(cfg, fetchUrls), cfgVer, ipGeocoding
          ),
        log
      );
    }

    /// <summary>
    /// Maps every URL to a timed fetch and keeps the first success; otherwise the per-URL errors
    /// are gathered into an ImmutableArray, wrapped in Failure and logged.
    /// </summary>
    public static Future<Either<Failure, A>> fetchConfig<A>(
      Duration fetchTimeout,
      ImmutableArray<Url> urls, bool checkServerHeaders,
      Fn<Url, ConfigFetcher.UrlWithContext> fetchUrlMapper,
      Fn<string, ConfigFetcher.UrlWithContext, Option<GeocodeResult>, A> resultMapper,
      ILog log
    ) => Future.firstOfSuccessfulCollect(
      urls.Select(url => {
        var fetchUrls = fetchUrlMapper(url);
        // With checkServerHeaders on, the response must also carry the X-Organization header with
        // the expected value; with it off the timed fetch passes through unchanged.
        return ConfigFetcher.withTimeout(ConfigFetcher.fetch(fetchUrls), fetchTimeout)
          .mapVal(t => checkServerHeaders
            ? ConfigFetcher.checkingServerHeader(t, "X-Organization", "BelteLor")
            : t)
          ._2
          .mapT(wwwWithHeaders => {
            // The geocode comes from an optional response header, so it stays empty when the
            // server omits it.
            var ipGeocoding =
              wwwWithHeaders.headers.get("X-IP-Geocode")
                .map(s => new GeocodeResult(s));
            return resultMapper(wwwWithHeaders.www.text, fetchUrls, ipGeocoding);
          });
      }),
      e => e.ToImmutableArray()
    ).map(e => e.mapLeft(errs => {
        var err = new Failure(errs);
        logErrors(err, log);
        return err;
      })
    );

    /// <summary>
    /// Network-level ConfigWWWError entries log at ERROR and all other errors at DEBUG; willLog is
    /// checked first, so no entry is built for a disabled level.
    /// </summary>
    public static void logErrors(Failure failure, ILog log) {
      foreach (var err in failure.errors) {
        var level = err is ConfigWWWError ? Log.Level.ERROR : Log.Level.DEBUG;
        if (log.willLog(level))
          log.log(level, new LogEntry(
            $"Error while fetching configs: {err.message}",
            err.url.tags, err.url.extras.Add(F.t("url", err.url.url.ToString()))
          ));
      }
    }

    /// <summary>
    /// Holds every per-URL error so a caller can see why each URL failed.
    /// </summary>
    public struct Failure {
      public readonly ImmutableArray<ConfigFetchError> errors;

      public Failure(ImmutableArray<ConfigFetchError> errors) {
        this.errors = errors;
      }
      public override string ToString() => $"{nameof(LORVARELConfigFetcher)}.{nameof(Failure)}({errors.asDebugString()})";
    }
  }
}
