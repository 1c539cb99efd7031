/*
 * Wraps a geocoding result that holds a country code; it is compared by that string and serialized
 * as the plain string.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Data {
  public struct GeocodeResult : IEquatable<GeocodeResult> {
    public readonly string countryCode;

    public GeocodeResult(string countryCode) { this.countryCode = countryCode; }

    /// <summary>
    /// string.Equals lets null country codes compare equal, and GetHashCode returns 0 for them, so
    /// equal values keep equal hashes.
    /// </summary>
    public bool Equals(GeocodeResult other) => 
      string.Equals(countryCode, other.countryCode);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is GeocodeResult && Equals((GeocodeResult) obj);
    }

    public override int GetHashCode() => 
      countryCode != null ? countryCode.GetHashCode() : 0;

    public static bool operator ==(GeocodeResult left, GeocodeResult right) => 
      left.Equals(right);

    public static bool operator !=(GeocodeResult left, GeocodeResult right) => 
      !left.Equals(right);

    public override string ToString() => $"{GetType().Name}[" +
                                         $"{nameof(countryCode)}={countryCode}, " +
                                         $"]";

    /// <summary>
    /// Deserialization wraps every read string in Some, so any stored string, whatever its content,
    /// gives a GeocodeResult; no country code check happens here.
    /// </summary>
    public static readonly ISerializedRW<GeocodeResult> serializedRW =
      SerializedRW.map(
        SerializedRW.str, s => new GeocodeResult(s).some(), geo => geo.countryCode
      );
  }
}
