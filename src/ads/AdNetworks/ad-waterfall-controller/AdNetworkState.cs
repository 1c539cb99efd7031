using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public static class AdNetworkState {
    public static IAdNetworkState<A> ready<A>(A a) => new AdNetworkState<A>.Ready(a);

    /** Has ready ad. May not be finished yet. **/
    public static bool isReady<A>(this IAdNetworkState<A> state) => state.value.isSome;

    /** Has no ad. Finished fetching ads. **/
    public static bool noAd<A>(this IAdNetworkState<A> state) => state.finished && state.value.isNone;

    public static bool isStarted<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Started;
    public static bool isDelayed<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.StartedDelayed;
    public static bool isConsuming<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Retrieved;
    public static bool isFetching<A>(this IAdNetworkState<A> state) => !state.finished;
  }
}
