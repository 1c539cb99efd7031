/*
 * Immutable wrapper around a single AdWaterfallConfig, with a labelled text form.
 */
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;

namespace com.beltelor.ObroVia.Configuration {
    public struct RewardedCfg {
        public readonly AdWaterfallConfig waterfallConfig;

        public RewardedCfg(
            AdWaterfallConfig waterfallConfig
        ) {
            this.waterfallConfig = waterfallConfig;
        }

        public override string ToString() =>
            $"{nameof(RewardedCfg)}" +
            $"[{nameof(waterfallConfig)}: {waterfallConfig}]";
    }
}
