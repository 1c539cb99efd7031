/*
 * Configuration built from integer ids: an interstitial id, a rewarded id and an interstitial
 * video id, a list of banner id and size pairs, and a parental gate flag. Ids are wrapped in the
 * nested AdId struct, which can only be made through its constructor, so a plain int cannot be
 * passed where an AdId is expected. An implicit conversion still hands an AdId back as an int.
 * Both structs have value equality, and their hashes combine fields in declaration order.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
    public struct SuperAwesomeCfg : IEquatable<SuperAwesomeCfg> {
        public readonly AdId interstitialId;
        public readonly AdId rewardedId;
        public readonly AdId interstitialVideoId;
        /// <summary>
        /// Each entry pairs a banner's AdId with its size.
        /// </summary>
        public readonly ImmutableArray<Tpl<AdId, BannerSize>> banners;
        public readonly bool isParentalGateEnabled;

        public SuperAwesomeCfg(
            AdId interstitialId,
            AdId rewardedId,
            AdId interstitialVideoId,
            ImmutableArray<Tpl<AdId, BannerSize>> banners,
            bool isParentalGateEnabled
        ) {
            this.interstitialId = interstitialId;
            this.rewardedId = rewardedId;
            this.interstitialVideoId = interstitialVideoId;
            this.banners = banners;
            this.isParentalGateEnabled = isParentalGateEnabled;
        }

        public override string ToString() =>
            $"{nameof(SuperAwesomeCfg)}" +
            $"({nameof(interstitialId)}: {interstitialId}, " +
            $"{nameof(rewardedId)}: {rewardedId}, " +
            $"{nameof(interstitialVideoId)}: {interstitialVideoId}, " +
            $"{nameof(banners)}: {banners}, " +
            $"{nameof(isParentalGateEnabled)}: {isParentalGateEnabled})";

        /// <summary>
        /// Folds the five fields in declaration order with multiplier 397. These are the same
        /// fields Equals checks, so equal configs hash alike.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                var hashCode = 0;
                hashCode = (hashCode*397) ^ interstitialId.GetHashCode();
                hashCode = (hashCode*397) ^ rewardedId.GetHashCode();
                hashCode = (hashCode*397) ^ interstitialVideoId.GetHashCode();
                hashCode = (hashCode*397) ^ banners.GetHashCode();
                hashCode = (hashCode*397) ^ isParentalGateEnabled.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(SuperAwesomeCfg other) =>
            interstitialId.Equals(other.interstitialId) &&
            rewardedId.Equals(other.rewardedId) &&
            interstitialVideoId.Equals(other.interstitialVideoId) &&
            banners.Equals(other.banners) &&
            isParentalGateEnabled.Equals(other.isParentalGateEnabled);

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is SuperAwesomeCfg && Equals((SuperAwesomeCfg) obj);
        }

        public static bool operator ==(SuperAwesomeCfg left, SuperAwesomeCfg right) => left.Equals(right);

        public static bool operator !=(SuperAwesomeCfg left, SuperAwesomeCfg right) => !left.Equals(right);

        public enum BannerSize {
            LEADER_320_50,
            LEADER_300_50,
            LEADER_728_90,
            MPU_300_250
        }

        public struct AdId : IEquatable<AdId> {
            public readonly int id;

            public AdId(int id) {
                this.id = id;
            }

            public override string ToString() => $"{nameof(AdId)}(id: {id})";

            /// <summary>
            /// The hash reduces to the id itself, because (0 * 397) ^ id == id. For example,
            /// AdId(42) hashes to 42.
            /// </summary>
            public override int GetHashCode() {
                unchecked {
                    var hashCode = 0;
                    hashCode = (hashCode*397) ^ id;
                    return hashCode;
                }
            }

            public bool Equals(AdId other) => id == other.id;

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is AdId && Equals((AdId)obj);
            }

            public static bool operator ==(AdId left, AdId right) => left.Equals(right);

            public static bool operator !=(AdId left, AdId right) => !left.Equals(right);

            /// <summary>
            /// The conversion is implicit, so an AdId can be used wherever an int is needed. Going
            /// the other way requires the constructor.
            /// </summary>
            public static implicit operator int(AdId id) => id.id;
        }

        public enum BannerColor {
            TRANSPARENT,
            GRAY
        }
    }
}
