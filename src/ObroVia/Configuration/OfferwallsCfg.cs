/*
 * Describes which offerwall networks can be used, each with a float weight, and picks one by
 * weight. Each entry is parsed from a config node whose "name" goes through AdNetwork_.cfgParser
 * and whose "weight" is read as a float. OfferwallsCfg keeps the entries in an immutable list.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;
using static com.beltelor.LORVARELLib.Configuration.ConfigExts;

namespace com.beltelor.ObroVia.Configuration {
 public struct OfferwallsCfg {
    public readonly ImmutableList<OfferwallEntry> entries;

    public OfferwallsCfg(ImmutableList<OfferwallEntry> entries) {
      this.entries = entries;
    }

    /// <summary>
    /// Evaluated on each read. It asks randomElementByWeight for an entry using each entry's weight
    /// and maps the result to that entry's network. When no entry comes back, the result stays
    /// None.
    /// </summary>
    public Option<AdNetwork> randomType =>
      entries.randomElementByWeight(a => a.weight).map(_ => _.type);

    public override string ToString() =>
      $"{nameof(OfferwallsCfg)}[" +
        $"{nameof(entries)}: {entries.asDebugString()}" +
      "]";

    public struct OfferwallEntry : IEquatable<OfferwallEntry> {
      public readonly AdNetwork type;
      public readonly float weight;

      public OfferwallEntry(AdNetwork type, float weight) {
        this.type = type;
        this.weight = weight;
      }

      /// <summary>
      /// The weight uses float.Equals, under which NaN equals NaN, so equality and GetHashCode stay
      /// consistent even for NaN weights.
      /// </summary>
      public bool Equals(OfferwallEntry other) => type == other.type && weight.Equals(other.weight);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is OfferwallEntry && Equals((OfferwallEntry) obj);
      }

      public override int GetHashCode() {
        unchecked {
          return ((int) type * 397) ^ weight.GetHashCode();
        }
      }

      public static bool operator ==(OfferwallEntry left, OfferwallEntry right) => left.Equals(right);
      public static bool operator !=(OfferwallEntry left, OfferwallEntry right) => !left.Equals(right);

      public override string ToString() => $"{nameof(OfferwallEntry)}[{type}, {nameof(weight)}: {weight}]";

      /// <summary>
      /// Builds each entry from its nested config by reading "name" through AdNetwork_.cfgParser
      /// and "weight" as a float. The construction runs inside flatMapTry on the config parser.
      /// </summary>
      public static readonly Config.Parser<OfferwallEntry> parser = 
        Config.configParser.flatMapTry((ConfigPath path, IConfig scfg) => new OfferwallEntry(scfg.get("name", AdNetwork_.cfgParser), scfg.getFloat("weight")));
    }
  }
}
