/*
 * Wraps a config-parsed flag for whether the offerwall costs more than a banner, and pairs it with
 * offerwall functions held as either game-handled (left) or SDK-handled (right). The side-specific
 * constructors lift one kind of function set into the Either, and the network is read from
 * whichever side is present.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public struct OfferwallMoreExpensiveThanBanner : IEquatable<OfferwallMoreExpensiveThanBanner> {
    public readonly bool value;

    #region Equality

    public bool Equals(OfferwallMoreExpensiveThanBanner other) {
      return value == other.value;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;

      // A boxed value of any other type gives false; only a boxed flag is unboxed and compared by
      // its bool.
      return obj is OfferwallMoreExpensiveThanBanner && Equals((OfferwallMoreExpensiveThanBanner) obj);
    }

    public override int GetHashCode() {
      return value.GetHashCode();
    }

    public static bool operator ==(OfferwallMoreExpensiveThanBanner left, OfferwallMoreExpensiveThanBanner right) {
      return left.Equals(right);
    }

    public static bool operator !=(OfferwallMoreExpensiveThanBanner left, OfferwallMoreExpensiveThanBanner right) {
      return !left.Equals(right);
    }

    #endregion

    public OfferwallMoreExpensiveThanBanner(bool value) {
      this.value = value;
    }

    public override string ToString() => $"{nameof(OfferwallMoreExpensiveThanBanner)}({value})";

    /// <summary>
    /// Lets the flag be used directly as a condition, e.g. if (offerwall.moreExpensiveThanBanner).
    /// </summary>
    public static implicit operator bool(OfferwallMoreExpensiveThanBanner a) => a.value;

    /// <summary>
    /// Reuses the config bool parser and ignores the path, so a config value true becomes
    /// OfferwallMoreExpensiveThanBanner(true); parse failures come from boolParser.
    /// </summary>
    public static readonly Config.Parser<OfferwallMoreExpensiveThanBanner> parser =
      Config.boolParser.map((path, v) => new OfferwallMoreExpensiveThanBanner(v));
  }

  public struct LorvarelOfferwall {
    public readonly Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    public LorvarelOfferwall(
      Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner
    ) {
      this.fns = fns;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    /// <summary>
    /// Game-handled functions are stored as the left side.
    /// </summary>
    public LorvarelOfferwall(GameHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) 
    : this(fns.left().r<SdkHandledOfferwallFns>(), moreExpensiveThanBanner) { }

    /// <summary>
    /// SDK-handled functions are stored as the right side.
    /// </summary>
    public LorvarelOfferwall(SdkHandledOfferwallFns fns, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner) 
    : this(fns.right().l<GameHandledOfferwallFns>(), moreExpensiveThanBanner) { }

    /// <summary>
    /// Returns a copy with new functions, keeping the cost flag.
    /// </summary>
    public LorvarelOfferwall withFns(Either<GameHandledOfferwallFns, SdkHandledOfferwallFns> fns) =>
      new LorvarelOfferwall(fns, moreExpensiveThanBanner);

    public override string ToString() => $"{nameof(LorvarelOfferwall)}[{nameof(fns)}: {fns}, {moreExpensiveThanBanner}]";

    /// <summary>
    /// Both sides expose a network, so fold reads it from whichever side is held.
    /// </summary>
    public AdNetwork network => fns.fold(_ => _.network, _ => _.network);
  }
}
