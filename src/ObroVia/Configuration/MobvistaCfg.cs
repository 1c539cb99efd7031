/*
 * Immutable set of five identifier strings with full value equality, so two values built from the
 * same strings compare and hash alike.
 */
using System;

namespace com.beltelor.ObroVia.Configuration {
    public struct MobvistaCfg : IEquatable<MobvistaCfg> {
        public readonly string appId;
        public readonly string apiKey;
        public readonly string interstitialId;
        public readonly string interstitialVideoId;
        public readonly string rewardedId;

        public MobvistaCfg(
            string appId,
            string apiKey,
            string interstitialId,
            string interstitialVideoId,
            string rewardedId
        ) {
            this.appId = appId;
            this.apiKey = apiKey;
            this.interstitialId = interstitialId;
            this.interstitialVideoId = interstitialVideoId;
            this.rewardedId = rewardedId;
        }

        public override string ToString() =>
            $"{nameof(MobvistaCfg)}(appId: {appId}, apiKey: {apiKey}, " +
            $"interstitialId: {interstitialId}, interstitialVideoId: {interstitialVideoId}, " +
            $"rewardedId: {rewardedId})";

        public override int GetHashCode() {
            unchecked {
                // A null field hashes as 0, and each step multiplies by 397 and XORs in the next
                // field, wrapping on overflow. Five null fields give 0, consistent with Equals,
                // which treats two nulls as equal.
                var hashCode = (appId != null ? appId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (apiKey != null ? apiKey.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (interstitialId != null ? interstitialId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (interstitialVideoId != null ? interstitialVideoId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (rewardedId != null ? rewardedId.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively, and is true when both sides are
        /// null.
        /// </summary>
        public bool Equals(MobvistaCfg other) =>
            string.Equals(appId, other.appId) && string.Equals(apiKey, other.apiKey) &&
            string.Equals(interstitialId, other.interstitialId) &&
            string.Equals(interstitialVideoId, other.interstitialVideoId) &&
            string.Equals(rewardedId, other.rewardedId);

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is MobvistaCfg && Equals((MobvistaCfg) obj);
        }

        /// <summary>
        /// Both operators go through Equals, so == and != never disagree with it.
        /// </summary>
        public static bool operator ==(MobvistaCfg left, MobvistaCfg right) => left.Equals(right);

        public static bool operator !=(MobvistaCfg left, MobvistaCfg right) => !left.Equals(right);
    }
}
