/*
 * Describes Unity layers in two ways: UnityLayer keeps a layer's name, index and bit mask, and
 * UnitySortingLayer keeps a sorting layer's name and id. Both convert implicitly to int so they
 * can be assigned where a number is expected.
 */
using System;

namespace com.beltelor.ObroVia.Data {
  public struct UnityLayer {
    public readonly string name;
    public readonly int index;
    public readonly int mask;

    public UnityLayer(string name, int index) {
      this.name = name;
      this.index = index;
      // Sets one bit per layer, e.g. index 5 gives 1 << 5 = 32. C# uses only the low five bits of
      // the shift count, so only indexes 0–31 give distinct masks, and index 31 yields a negative
      // int.
      mask = (1 << index);
    }

    // For assigning to layer
    public static implicit operator int(UnityLayer layer) => layer.index;
  }

  public class UnitySortingLayer : IEquatable<UnitySortingLayer> {
    public readonly string name;
    public readonly int id;

    public static implicit operator int(UnitySortingLayer layer) => layer.id;
    public static implicit operator string(UnitySortingLayer layer) => layer.name;

    public UnitySortingLayer(string name, int id) {
      this.name = name;
      this.id = id;
    }

    public override string ToString() => $"{nameof(UnitySortingLayer)}({nameof(name)}: {name}, {nameof(id)}: {id})";

    public override int GetHashCode() {
      unchecked {
        var hashCode = 0;
        hashCode = (hashCode * 397) ^ (name == null ? 0 : name.GetHashCode());
        hashCode = (hashCode * 397) ^ id;
        return hashCode;
      }
    }

    public bool Equals(UnitySortingLayer other) =>
      string.Equals(name, other.name) && id == other.id;

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this,   obj)) return true;
      return obj is UnitySortingLayer && Equals((UnitySortingLayer) obj);
    }

    /// <summary>
    /// The static object.Equals returns true for two nulls and false when just one side is null,
    /// before it calls the instance Equals.
    /// </summary>
    public static bool operator ==(UnitySortingLayer left, UnitySortingLayer right) =>
      Equals(left, right);

    public static bool operator !=(UnitySortingLayer left, UnitySortingLayer right) =>
      !Equals(left, right);
  }
}
