/*
 * ApplyError carries a message with string-pair extras; fetch asynchronously yields either a
 * LORVARELConfigFetcher.Failure or config JSON bundled with its URL and version, given version,
 * optional geocoding and age, timeout, URLs and log.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Configuration {
  public interface ApplyError {
    string message { get; }
    ImmutableArray<Tpl<string, string>> extras { get; }
  }

  public interface ITLPConfigFetcher {
    Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetch(
      CfgVer cfgVer, Option<GeocodeResult> deviceGeocoding, Duration fetchTimeout,
      LORVARELConfigFetcherUrls urls, Option<Age> playerAge, ILog log
    );
  }
}
