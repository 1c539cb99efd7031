using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public static class AdStatus {
    public static Option<A> gotAdValue<A>(this IAdStatus<A> state) =>
      (state as AdStatus<A>.GotAd).opt().map(got => got.value);

    public static bool isGotAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.GotAd;
    public static bool isNoAd<A>(this IAdStatus<A> state) => state is AdStatus<A>.Failure;
    public static Option<AdStatus<A>.Failure> asFailure<A>(this IAdStatus<A> state) => (state as AdStatus<A>.Failure).opt();
    public static bool isAdExpired<A>(this IAdStatus<A> state) => state is AdStatus<A>.AdExpired;

    public static IAdStatus<A> mapGotAd<A>(this IAdStatus<A> state, Fn<A, A> f) => 
      state.gotAdValue().fold(state, value => AdStatus<A>.GotAd.a(f(value)));
  }
}
