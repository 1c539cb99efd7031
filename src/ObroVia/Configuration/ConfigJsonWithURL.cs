/*
 * Pairs a fetched config JSON text with the URL it came from, and then pairs that with a config
 * version and an optional IP geocoding result, so the bundle can be compared and written to or
 * read from bytes. Both structs compare field by field. Their serializers are built by chaining
 * existing ones: the outer serializer nests the inner one, so its byte layout starts with the JSON
 * string and URL and continues with the version and the optional geocoding.
 */
using System;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
  public struct ConfigJsonWithURL : IEquatable<ConfigJsonWithURL> {
    public readonly string json;
    public readonly ConfigFetcher.UrlWithContext url;

    public ConfigJsonWithURL(string json, ConfigFetcher.UrlWithContext url) { 
      this.json = json;
      this.url = url;
    }

    public override string ToString() => $"{GetType().Name}[{url}, {nameof(json)}={json}]";

    public bool Equals(ConfigJsonWithURL other) {
      return string.Equals(json, other.json) && url.Equals(other.url);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is ConfigJsonWithURL && Equals((ConfigJsonWithURL) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Multiplying by 397 before the XOR makes the result depend on field order, and unchecked
        // lets the product wrap on overflow instead of throwing; a null json contributes 0.
        return ((json != null ? json.GetHashCode() : 0) * 397) ^ url.GetHashCode();
      }
    }

    public static bool operator ==(ConfigJsonWithURL left, ConfigJsonWithURL right) {
      return left.Equals(right);
    }

    public static bool operator !=(ConfigJsonWithURL left, ConfigJsonWithURL right) {
      return !left.Equals(right);
    }

    public static readonly ISerializedRW<ConfigJsonWithURL> serializedRW = 
      SerializedRW.and(SerializedRW.str, ConfigFetcher.UrlWithContext.serializedRW, 
      (json, url) => new ConfigJsonWithURL(json, url), c => c.json, c => c.url
    );
  }

  public struct ConfigJsonWithURLAndCfgVer : IEquatable<ConfigJsonWithURLAndCfgVer> {
    public readonly ConfigJsonWithURL configJson;
    public readonly CfgVer version;
    public readonly Option<GeocodeResult> ipGeocoding;

    public ConfigJsonWithURLAndCfgVer(ConfigJsonWithURL configJson, CfgVer version, Option<GeocodeResult> ipGeocoding) {
      this.configJson = configJson;
      this.version = version;
      this.ipGeocoding = ipGeocoding;
    }

    public bool Equals(ConfigJsonWithURLAndCfgVer other) {
      // ipGeocoding is left out here and in GetHashCode, so two values that differ only in
      // geocoding compare equal and hash alike; serializedRW still writes it.
      return configJson.Equals(other.configJson) && version.Equals(other.version);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is ConfigJsonWithURLAndCfgVer && Equals((ConfigJsonWithURLAndCfgVer) obj);
    }

    public override int GetHashCode() {
      unchecked {
        return (configJson.GetHashCode() * 397) ^ version.GetHashCode();
      }
    }

    public static bool operator ==(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) {
      return left.Equals(right);
    }

    public static bool operator !=(ConfigJsonWithURLAndCfgVer left, ConfigJsonWithURLAndCfgVer right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"{GetType().Name}[" +
                                         $"{nameof(version)}={version}, " +
                                         $"{nameof(configJson)}={configJson}" +
                                         $"]";

    /// <summary>
    /// Fields are written in the order given: the config JSON with its URL, then the version, then
    /// the geocoding wrapped by SerializedRW.opt so that an absent value can be stored too. Reading
    /// expects the same order.
    /// </summary>
    public static readonly ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW =
        SerializedRW.and(
          ConfigJsonWithURL.serializedRW, CfgVer.serializedRW, SerializedRW.opt(GeocodeResult.serializedRW),
          (configJson, version, ipGeocoding) => new ConfigJsonWithURLAndCfgVer(configJson, version, ipGeocoding),
          c => c.configJson, c => c.version, c => c.ipGeocoding
      );
  }
}
