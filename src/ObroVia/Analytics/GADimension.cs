/*
 * Immutable pair of a numeric index and a string value, compared by value: two instances are equal
 * only when both the index and the value match, and the hash code mixes both so equal instances
 * hash alike.
 */
using System;
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.ObroVia.Analytics {
  public class GADimension : IDimension, IEquatable<GADimension> {
    public uint index { get; }
    public readonly string value;

    public GADimension(uint index, string value) {
      this.index = index;
      this.value = value;
    }

    public Boolean Equals(GADimension other) {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return index == other.index && String.Equals(value, other.value);
    }

    public override Boolean Equals(Object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact runtime type check, so an instance of a derived type never equals a GADimension.
      if (obj.GetType() != GetType()) return false;
      return Equals((GADimension)obj);
    }

    public override Int32 GetHashCode() {
      // Unchecked so the multiply wraps instead of throwing on overflow; a null value contributes
      // 0.
      unchecked { return ((Int32)index * 397) ^ (value?.GetHashCode() ?? 0); }
    }

    public static Boolean operator ==(GADimension left, GADimension right) { return Equals(left, right); }
    public static Boolean operator !=(GADimension left, GADimension right) { return !Equals(left, right); }

    public override string ToString() {
      return $"{nameof(GADimension)}[" +
             $"{nameof(index)}: {index}, " +
             $"{nameof(value)}: {value}" +
             $"]";
    }
  }
}
