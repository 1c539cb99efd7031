/*
 * Describes one banner setup: its screen position, its waterfall settings, and a function that may
 * supply show and hide functions for a fallback banner. The struct has value equality across all
 * three fields.
 */
using System;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
    public struct BannerCfg : IEquatable<BannerCfg> {
        public readonly Type type;
        public readonly AdWaterfallConfig waterfallConfig;
        /// <summary>
        /// Invoked on demand and yields an Option, so callers must handle the case where there is
        /// no fallback banner.
        /// </summary>
        public readonly Fn<Option<BannerShowHideFns>> retrieveFallbackBanner;

        public BannerCfg(
            Type type,
            AdWaterfallConfig waterfallConfig,
            Fn<Option<BannerShowHideFns>> retrieveFallbackBanner
        ) {
            this.type = type;
            this.waterfallConfig = waterfallConfig;
            this.retrieveFallbackBanner = retrieveFallbackBanner;
        }

        public override string ToString() =>
            $"BannerCfg(type: {type}, waterfallConfig: {waterfallConfig}, retrieveFallbackBanner: {retrieveFallbackBanner})";

        /// <summary>
        /// Combines the three fields in a fixed order with multiplier 397. These are the same
        /// fields Equals compares, and a null function contributes 0.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = 0;
                hashCode = (hashCode*397) ^ type.GetHashCode();
                hashCode = (hashCode*397) ^ waterfallConfig.GetHashCode();
                hashCode = (hashCode*397) ^ (retrieveFallbackBanner == null ? 0 : retrieveFallbackBanner.GetHashCode());
                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals call is null-safe: two null functions are equal, and otherwise
        /// the function's own Equals decides.
        /// </summary>
        public bool Equals(BannerCfg other) =>
            type.Equals(other.type) &&
            waterfallConfig.Equals(other.waterfallConfig) &&
            Equals(retrieveFallbackBanner, other.retrieveFallbackBanner);

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is BannerCfg && Equals((BannerCfg) obj);
        }

        public static bool operator ==(BannerCfg left, BannerCfg right) => left.Equals(right);

        public static bool operator !=(BannerCfg left, BannerCfg right) => !left.Equals(right);

        /// <summary>
        /// Stored as a byte and selects top or bottom placement.
        /// </summary>
        public enum Type : byte {
            Top,
            Bottom
        }
    }
}
