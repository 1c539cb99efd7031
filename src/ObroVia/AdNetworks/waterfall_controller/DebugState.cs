/*
 * Holds value types and helpers for ad fetch diagnostics. DebugState is an equality-comparable
 * snapshot of whether an ad is present, plus one tuple per waterfall network. The helpers turn a
 * bool into HasAd, build an analytics-backed fetch reporter, and render AdFetchReportState values
 * as strings. AdNetworkPriority wraps an int with value equality.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public static class HasAd_ {
    /// <summary>
    /// true maps to HasAd.HasAd and false maps to HasAd.NoAd.
    /// </summary>
    public static HasAd asHasAd(this bool b) => b ? HasAd.HasAd : HasAd.NoAd;
  }

  public struct DebugState<A> : IEquatable<DebugState<A>> {
    public readonly bool hasAd;
    public readonly ImmutableList<Tpl<
      AdNetwork, Either<AdWaterfallState, IAdNetworkState<A>>, HasAd
    >> waterfall;

    /// <summary>
    /// Compares the waterfall element by element in order, so the same tuples in a different order
    /// count as a different state.
    /// </summary>
    public bool Equals(DebugState<A> other) => 
      hasAd == other.hasAd && waterfall.SequenceEqual(other.waterfall);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is DebugState<A> && Equals((DebugState<A>) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Folds each tuple's hash in list order as h * 397 ^ hash, which keeps it order-sensitive
        // like Equals. A null list contributes 0. For example, an empty list folds to 0, so the
        // result is just hasAd.GetHashCode() * 397.
        return (hasAd.GetHashCode() * 397) ^ (waterfall != null ? waterfall.Aggregate(0, (h, t) => h * 397 ^ t.GetHashCode()) : 0);
      }
    }

    public static bool operator ==(DebugState<A> left, DebugState<A> right) {
      return left.Equals(right);
    }

    public static bool operator !=(DebugState<A> left, DebugState<A> right) {
      return !left.Equals(right);
    }

    public DebugState(bool hasAd, ImmutableList<Tpl<AdNetwork, Either<AdWaterfallState, IAdNetworkState<A>>, HasAd>> waterfall) {
      this.hasAd = hasAd;
      this.waterfall = waterfall;
    }

    public override string ToString() =>
      $"DebugState[\nhasAd: {hasAd},\n{waterfall.mkStringEnum("\n")}\n]";
  }

  public static class AdFetchReport_ {
    /// <summary>
    /// The returned reporter captures analytics and type. Each call wraps its first argument n, the
    /// captured type and the state in an AE_LORVARELAds_AdFetch event and sends it through
    /// analytics.report.
    /// </summary>
    public static AdFetchReport create(LORVARELAnalytics analytics, AdType type) =>
      new AdFetchReport((n, state) => analytics.report(new AE_LORVARELAds_AdFetch(n, type, state)));
  }

  public static class AdFetchReportState_ {
    /// <summary>
    /// Each named state renders as its own name. Any other value goes to F.matchErr with the enum's
    /// type name and the value's ToString.
    /// </summary>
    public static readonly Str<AdFetchReportState> str = new Str.LambdaStr<AdFetchReportState>(a => {
      switch(a) {
        case AdFetchReportState.Start: return "Start";
        case AdFetchReportState.Delayed: return "Delayed";
        case AdFetchReportState.Done: return "Done";
        case AdFetchReportState.Fail: return "Fail";
        case AdFetchReportState.NoFill: return "NoFill";
        case AdFetchReportState.AdExpired: return "AdExpired";
        case AdFetchReportState.IllegalStateSwitch: return "IllegalStateSwitch";
        default: return F.matchErr<string>(nameof(AdFetchReportState), a.ToString());
      }
    });
  }

  [Serializable]
  public struct AdNetworkPriority : IEquatable<AdNetworkPriority> {
    public readonly int priority;
    public AdNetworkPriority(int priority) { this.priority = priority; }

    public bool Equals(AdNetworkPriority other) {
      return priority == other.priority;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AdNetworkPriority && Equals((AdNetworkPriority) obj);
    }

    public override int GetHashCode() {
      // The hash is the priority value itself, so equal priorities hash equally.
      return priority;
    }

    public static bool operator ==(AdNetworkPriority left, AdNetworkPriority right) {
      return left.Equals(right);
    }

    public static bool operator !=(AdNetworkPriority left, AdNetworkPriority right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"AdNetworkPriority({priority})";
  }
}
