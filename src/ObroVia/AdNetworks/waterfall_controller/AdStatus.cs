/*
 * Models what a network reports about a fetched ad: it has an ad, it failed (general or no fill),
 * or the ad expired. The extension helpers test and unwrap these cases without casts at the call
 * site.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  // What an ad network says about its ad.
  public interface IAdStatus<A> {}

  public abstract class AdStatus<A> : IAdStatus<A> {
    /// <summary>
    /// The private constructor means the nested cases are the only subclasses.
    /// </summary>
    AdStatus() {}

    public sealed class GotAd : AdStatus<A> {
      public readonly A value;
      GotAd(A value) { this.value = value; }
      public static IAdStatus<A> a(A value) => new GotAd(value);
      public override string ToString() => $"GotAd({value})";
    }

    public sealed class Failure : AdStatus<A> {
      /// <summary>
      /// Two shared instances, one per report state, so no new Failure objects are made per fetch.
      /// </summary>
      public static readonly Failure
        generalInstance = new Failure(AdFetchReportState.Fail),
        noFillInstance = new Failure(AdFetchReportState.NoFill);

      public readonly AdFetchReportState reportState;
      Failure(AdFetchReportState reportState) { this.reportState = reportState; }
      public override string ToString() => $"Failure({reportState})";
    }

    public sealed class AdExpired : AdStatus<A> {
      public static readonly AdExpired instance = new AdExpired();
      AdExpired() {}
      public override string ToString() => nameof(AdExpired);
    }
  }

  public static class AdStatus {
    /// <summary>
    /// Gives None for Failure, AdExpired or any other status.
    /// </summary>
    public static Option<A> gotAdValue<A>(this IAdStatus<A> state) =>
      (state as AdStatus<A>.GotAd).opt().map(got => got.value);

    public static bool isGotAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.GotAd;
    /// <summary>
    /// True for both shared failures, no-fill as well as general.
    /// </summary>
    public static bool isNoAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.Failure;
    public static Option<AdStatus<A>.Failure> asFailure<A>(this IAdStatus<A> state) => (state as AdStatus<A>.Failure).opt();
    public static bool isAdExpired<A>(this IAdStatus<A> state) => state is AdStatus<A>.AdExpired;

    /// <summary>
    /// Changes only a GotAd value; any other status comes back as the same object.
    /// </summary>
    public static IAdStatus<A> mapGotAd<A>(this IAdStatus<A> state, Fn<A, A> f) => 
      state.gotAdValue().fold(state, value => AdStatus<A>.GotAd.a(f(value)));
  }
}
