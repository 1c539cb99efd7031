/*
 * Wraps an ordered, immutable list of GADimension values with order-sensitive value equality. It
 * also exposes the list as a dictionary keyed by IDimension.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.Analytics {
    public struct GADimensionData : IEquatable<GADimensionData> {
        public readonly ImmutableArray<GADimension> dimensions;

        public GADimensionData(ImmutableArray<GADimension> dimensions) {
            this.dimensions = dimensions;
        }

        public bool Equals(GADimensionData other) {
            // Compares element by element, so the same dimensions in a different order are
            // unequal.
            return dimensions.SequenceEqual(other.dimensions);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is GADimensionData && Equals((GADimensionData) obj);
        }

        public override int GetHashCode() {
            // Each step computes (h * 397) ^ d, since * binds tighter than ^, and unchecked lets
            // the product wrap. Order matters: element hashes 1 then 2 give 399, while 2 then 1
            // give 795.
            unchecked { return dimensions.Aggregate(0, (h, d) => h * 397 ^ d.GetHashCode()); }
        }

        public static bool operator ==(GADimensionData left, GADimensionData right) {
            return left.Equals(right);
        }

        public static bool operator !=(GADimensionData left, GADimensionData right) {
            return !left.Equals(right);
        }

        public override string ToString() {
            return $"{nameof(GADimensionData)}[{dimensions.mkString(",")}]";
        }

        /// <summary>
        /// Rebuilt on every read. Each dimension, cast to IDimension, becomes a key whose entry is
        /// that dimension's own value.
        /// </summary>
        public IDictionary<IDimension, string> values => dimensions.toDict(a => (IDimension) a, a => a.value);
    }
}
