/*
 * Holds an immutable set of strings in gaWhitelist and gives the struct value equality based on
 * the set's contents. Two instances built from the same strings in a different order compare equal
 * and hash alike.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.Analytics {
    public struct AnalyticsEventWhitelist : IEquatable<AnalyticsEventWhitelist> {
        public readonly ImmutableHashSet<string> gaWhitelist;

        public AnalyticsEventWhitelist(ImmutableHashSet<string> gaWhitelist) {
            this.gaWhitelist = gaWhitelist;
        }

        /// <summary>
        /// SetEquals compares contents only, so element order and which set instance is held make
        /// no difference.
        /// </summary>
        public bool Equals(AnalyticsEventWhitelist other) => gaWhitelist.SetEquals(other.gaWhitelist);

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is AnalyticsEventWhitelist && Equals((AnalyticsEventWhitelist) obj);
        }

        public override int GetHashCode() {
            // XOR of element hashes ignores order, which matches SetEquals. A hash set holds no
            // duplicates, so no pair of equal strings can cancel out. A null set hashes to 0.
            return (gaWhitelist != null ? gaWhitelist.Aggregate(0, (h, s) => h ^ s.GetHashCode()) : 0);
        }

        public static bool operator ==(AnalyticsEventWhitelist left, AnalyticsEventWhitelist right) {
            return left.Equals(right);
        }

        public static bool operator !=(AnalyticsEventWhitelist left, AnalyticsEventWhitelist right) {
            return !left.Equals(right);
        }

        public override string ToString() =>
            $"{nameof(AnalyticsEventWhitelist)}" +
            $"[{nameof(gaWhitelist)}: {gaWhitelist.asDebugString()}]";
    }
}
