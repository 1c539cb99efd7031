/*
 * Builds a config download as a chain of steps, each taking and returning the URL paired with a
 * Future of either a ConfigFetchError or the finished response with its headers. fetch starts the
 * GET and turns a cancelled or failed request into a ConfigWWWError. withTimeout and
 * checkingServerHeader each wrap the Future of an earlier step, pass its errors through unchanged
 * and add their own kind of error. Because the URL travels beside the Future, every error built
 * along the way carries it. ResponseHeaders gives the header check a case-insensitive lookup, and
 * UrlWithContext can be serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Configuration {
  // Fetches configs over HTTP. A fetch is its URL with the Future of its result, so that the
  // steps after it (timeout, header check) can name the URL in their errors.
  public static class ConfigFetcher {
    /// <summary>
    /// The URL of a fetch plus key-value pairs kept with it. Equality compares the URL and both
    /// pair lists element by element, in order.
    /// </summary>
    public struct UrlWithContext : IEquatable<UrlWithContext> {
      public readonly Uri url;
      // Go into the log entries about this URL.
      public readonly ImmutableArray<Tpl<string, string>> tags, extras;

      public UrlWithContext(Uri url, ImmutableArray<Tpl<string, string>> tags, ImmutableArray<Tpl<string, string>> extras) {
        this.url = url;
        this.tags = tags;
        this.extras = extras;
      }

      public bool Equals(UrlWithContext other) =>
        Equals(url, other.url) && tags.SequenceEqual(other.tags) && extras.SequenceEqual(other.extras);
      public override bool Equals(object obj) => obj is UrlWithContext u && Equals(u);
      public override int GetHashCode() {
        // Mixes only the URL's hash and the two list lengths. Values that Equals calls equal
        // therefore always hash alike, while lists of the same lengths with different pairs share
        // a hash.
        unchecked { return (((url?.GetHashCode() ?? 0) * 397) ^ tags.Length) * 397 ^ extras.Length; }
      }

      public override string ToString() =>
        $"{nameof(UrlWithContext)}({url}, {nameof(tags)}: [{string.Join(", ", tags)}], {nameof(extras)}: [{string.Join(", ", extras)}])";

      /// <summary>
      /// A pair list is stored as a four-byte count followed by each pair's two length-prefixed
      /// strings.
      /// </summary>
      static readonly ISerializedRW<ImmutableArray<Tpl<string, string>>> pairsRW =
        SerializedRW.immutableArray(SerializedRW.tpl(SerializedRW.str, SerializedRW.str));

      /// <summary>
      /// Writes the URL's OriginalString, then tags, then extras. On reading, a string that the Uri
      /// constructor throws on makes the whole value unreadable (None) instead of throwing.
      /// </summary>
      public static readonly ISerializedRW<UrlWithContext> serializedRW = SerializedRW.and(
        SerializedRW.mapTry(SerializedRW.str, s => new Uri(s), u => u.OriginalString),
        SerializedRW.and(pairsRW, pairsRW, (tags, extras) => F.t(tags, extras), t => t._1, t => t._2),
        (url, t) => new UrlWithContext(url, t._1, t._2), u => u.url, u => F.t(u.tags, u.extras)
      );
    }

    // A GET of the URL. A failed request (no connection, a non-2xx status) is a ConfigWWWError.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch(UrlWithContext url) =>
      F.t(url, new WWW(url.url.AbsoluteUri).toFuture().value.map(result => result.fold(
        cancelled => new Either<ConfigFetchError, WWWWithHeaders>(new ConfigWWWError(url, cancelled.ToString())),
        e => e.fold(
          wwwErr => new Either<ConfigFetchError, WWWWithHeaders>(new ConfigWWWError(url, wwwErr.error)),
          www => new Either<ConfigFetchError, WWWWithHeaders>(new WWWWithHeaders(www))
        )
      )));

    // A ConfigTimeoutError when the fetch doesn't complete within the timeout of the time context's clock.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> withTimeout(
      Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch, Duration timeout,
      ITimeContext timeContext = null
    ) => F.t(fetch._1, fetch._2.timeout(timeout, timeContext).map(result => result.fold(
      _ => new Either<ConfigFetchError, WWWWithHeaders>(new ConfigTimeoutError(fetch._1, timeout)),
      e => e
    )));

    // A ConfigWrongHeaderError when the response's header isn't the expected value.
    public static Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> checkingServerHeader(
      Tpl<UrlWithContext, Future<Either<ConfigFetchError, WWWWithHeaders>>> fetch, string headerName, string expectedValue
    ) => F.t(fetch._1, fetch._2.map(result => result.fold(
      err => new Either<ConfigFetchError, WWWWithHeaders>(err),
      www => {
        // Looked up without regard to the case of headerName; a header absent from the response
        // gives None.
        var actual = www.headers.get(headerName);
        // The value must match exactly, case included, so expecting "cfg" and getting "CFG" fails.
        // A missing header also fails, and the error records None as the actual value.
        return actual.exists(v => v == expectedValue)
          ? new Either<ConfigFetchError, WWWWithHeaders>(www)
          : new Either<ConfigFetchError, WWWWithHeaders>(new ConfigWrongHeaderError(fetch._1, headerName, expectedValue, actual));
      }
    )));
  }

  // A finished request with its response headers.
  public struct WWWWithHeaders {
    public readonly WWW www;
    public readonly ResponseHeaders headers;

    /// <summary>
    /// The headers are copied once here from the finished WWW, and later lookups read this copy.
    /// </summary>
    public WWWWithHeaders(WWW www) {
      this.www = www;
      headers = new ResponseHeaders(www.responseHeaders);
    }

    public override string ToString() => $"{nameof(WWWWithHeaders)}({www.url}, {headers})";
  }

  public struct ResponseHeaders {
    readonly IDictionary<string, string> headers;

    /// <summary>
    /// Copies into a new dictionary with an ordinal case-ignoring comparer, so get("content-type")
    /// finds a "Content-Type" entry.
    /// </summary>
    public ResponseHeaders(IDictionary<string, string> headers) {
      this.headers = new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
    }

    // The name is matched without regard to case.
    public Option<string> get(string name) =>
      headers.TryGetValue(name, out var value) ? value.some() : Option<string>.None;

    /// <summary>
    /// Lists entries in the dictionary's enumeration order as "name: value".
    /// </summary>
    public override string ToString() => $"[{string.Join(", ", headers.Select(kv => $"{kv.Key}: {kv.Value}"))}]";
  }

  /// <summary>
  /// Base of every error the fetch steps produce. Each subclass supplies message, and the URL it
  /// holds is the one paired with the failed fetch.
  /// </summary>
  public abstract class ConfigFetchError {
    public readonly ConfigFetcher.UrlWithContext url;
    protected ConfigFetchError(ConfigFetcher.UrlWithContext url) { this.url = url; }
    public abstract string message { get; }
    /// <summary>
    /// Uses the runtime type's name, so a timeout prints as ConfigTimeoutError(url: timed out after
    /// 5000ms).
    /// </summary>
    public override string ToString() => $"{GetType().Name}({url.url}: {message})";
  }

  // The request failed: no connection, an error status or cancelled.
  public class ConfigWWWError : ConfigFetchError {
    public readonly string error;
    public ConfigWWWError(ConfigFetcher.UrlWithContext url, string error) : base(url) { this.error = error; }
    public override string message => $"request failed: {error}";
  }

  public class ConfigTimeoutError : ConfigFetchError {
    public readonly Duration timeout;
    public ConfigTimeoutError(ConfigFetcher.UrlWithContext url, Duration timeout) : base(url) { this.timeout = timeout; }
    public override string message => $"timed out after {timeout}";
  }

  // The server answered, but it isn't the one we expected.
  public class ConfigWrongHeaderError : ConfigFetchError {
    public readonly string headerName, expectedValue;
    public readonly Option<string> actualValue;

    public ConfigWrongHeaderError(
      ConfigFetcher.UrlWithContext url, string headerName, string expectedValue, Option<string> actualValue
    ) : base(url) {
      this.headerName = headerName;
      this.expectedValue = expectedValue;
      this.actualValue = actualValue;
    }

    /// <summary>
    /// A missing header shows as "none", e.g. "expected header Server: cfg, got none".
    /// </summary>
    public override string message =>
      $"expected header {headerName}: {expectedValue}, got {actualValue.fold("none", v => v)}";
  }
}
