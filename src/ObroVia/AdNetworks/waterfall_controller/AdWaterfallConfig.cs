/*
 * Parses waterfall settings from config: a fetch timeout, a reset period and an ordered list of
 * networks. Each list entry names a network and a repeat count, and the entries are expanded and
 * joined into one flat list. A strict parser fails on an unreadable network name. A lenient one
 * skips that entry.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public class AdWaterfallControllerConfig {
    public readonly Duration adFetchTimeout, resetMinPeriod;

    public AdWaterfallControllerConfig(Duration adFetchTimeout, Duration resetMinPeriod) {
      this.adFetchTimeout = adFetchTimeout;
      this.resetMinPeriod = resetMinPeriod;
    }

    public override string ToString() =>
      nameof(AdWaterfallControllerConfig) + "[" + 
        $"{nameof(adFetchTimeout)}: {adFetchTimeout}, " + 
        $"{nameof(resetMinPeriod)}: {resetMinPeriod}" + 
        "]";

    /// <summary>
    /// Both keys are required, so a missing one makes the parse fail.
    /// </summary>
    public static Config.Parser<AdWaterfallControllerConfig> parser = 
      Config.configParser.flatMapTry((_, cfg) => new AdWaterfallControllerConfig(
        cfg.get("ad-fetch-timeout", Duration.configParser),
        cfg.get("reset-min-period", Duration.configParser)
      ));
  }

  public struct AdWaterfallConfig {
    public readonly AdWaterfallControllerConfig controllerConfig;
    public readonly ImmutableList<AdNetwork> networks;

    public AdWaterfallConfig(AdWaterfallControllerConfig controllerConfig, ImmutableList<AdNetwork> networks) {
      this.controllerConfig = controllerConfig;
      this.networks = networks;
    }

    public AdWaterfallConfig withNetworks(ImmutableList<AdNetwork> networks) => new AdWaterfallConfig(controllerConfig, networks);

    public override string ToString() =>
      nameof(AdWaterfallConfig) + "[" + 
      $"{controllerConfig}, " +
      $"{nameof(networks)}: {networks.mkStringEnum(", ", "[", "]")}" + 
      "]";

    /// <summary>
    /// A network repeated in the list still counts only once here.
    /// </summary>
    public bool networkEnabled(AdNetwork network) => networks.Contains(network);

    static Config.Parser<IEnumerable<AdNetwork>> waterfallEntryParser(bool strict) =>
      Config.configParser.flatMapTry((path, cfg) => {
        // Strict mode wraps a required read in Some. Lenient mode turns an unknown or missing
        // network into None.
        var networkOpt =
          strict
            ? cfg.get("ad-net", AdNetwork_.cfgParser).some()
            : cfg.optGet("ad-net", AdNetwork_.cfgParser);
        // The loop over an Option runs at most once, and "times" is read only when a network was
        // found. For example, a network with times 3 yields that network three times.
        foreach (var network in networkOpt) {
          var times = cfg.getInt("times");
          return Enumerable.Repeat(network, times);
        }
        return Enumerable.Empty<AdNetwork>();
      });

    /// <summary>
    /// Entries keep their config order. For [A×2, B×1] the flat list is A, A, B.
    /// </summary>
    static Config.Parser<ImmutableList<AdNetwork>> networksParser(bool strict) =>
      Config.immutableListParser(waterfallEntryParser(strict)).map(
        l => l.flatten().ToImmutableList()
      );

    static Config.Parser<AdWaterfallConfig> parser(bool strict) =>
      Config.configParser.flatMapTry((_, cfg) => new AdWaterfallConfig(
        cfg.as_(AdWaterfallControllerConfig.parser),
        cfg.get("networks", networksParser(strict))
      ));

    public static readonly Config.Parser<AdWaterfallConfig> strictParser = parser(true);
    public static readonly Config.Parser<AdWaterfallConfig> ignoreUnknownNetworksParser = parser(false);
  }
}
