using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  // Where the waterfall is with one network.
  public abstract class AdNetworkState<A> : IAdNetworkState<A> {
    /// <summary>
    /// Together, value and finished decide what the helpers below report: ad present, done, or
    /// still busy.
    /// </summary>
    public abstract Option<A> value { get; }
    public abstract bool finished { get; }

    // A fetch was asked for and is running.
    public sealed class Started : AdNetworkState<A> {
      /// <summary>
      /// These states hold no data, so one shared instance per A is reused.
      /// </summary>
      public static readonly Started instance = new Started();
      public override Option<A> value => Option<A>.None;
      public override bool finished => false;
    }

    // The fetch runs longer than the waterfall waits for it.
    public sealed class StartedDelayed : AdNetworkState<A> {
      public static readonly StartedDelayed instance = new StartedDelayed();
      public override Option<A> value => Option<A>.None;
      public override bool finished => false;
    }

    /// <summary>
    /// Holds the fetched ad and counts as finished.
    /// </summary>
    public sealed class Ready : AdNetworkState<A> {
      readonly A ad;
      public Ready(A ad) { this.ad = ad; }
      public override Option<A> value => ad.some();
      public override bool finished => true;
    }

    /// <summary>
    /// Finished without an ad.
    /// </summary>
    public sealed class NoAd : AdNetworkState<A> {
      public static readonly NoAd instance = new NoAd();
      public override Option<A> value => Option<A>.None;
      public override bool finished => true;
    }

    // The ad was taken for showing and is not consumed yet.
    public sealed class Retrieved : AdNetworkState<A> {
      public static readonly Retrieved instance = new Retrieved();
      public override Option<A> value => Option<A>.None;
      /// <summary>
      /// Not finished, so isFetching is true and a reset leaves the network alone until the ad is
      /// consumed.
      /// </summary>
      public override bool finished => false;
    }

    public override string ToString() => GetType().Name;
  }

  public static class AdNetworkState {
    public static IAdNetworkState<A> ready<A>(A a) => new AdNetworkState<A>.Ready(a);

    /** Has ready ad. May not be finished yet. **/
    public static bool isReady<A>(this IAdNetworkState<A> state) => state.value.isSome;

    /** Has no ad. Finished fetching ads. **/
    public static bool noAd<A>(this IAdNetworkState<A> state) => state.finished && state.value.isNone;

    public static bool isStarted<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Started;
    public static bool isDelayed<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.StartedDelayed;
    public static bool isConsuming<A>(this IAdNetworkState<A> state) => state is AdNetworkState<A>.Retrieved;
    /// <summary>
    /// True for Started, StartedDelayed and Retrieved.
    /// </summary>
    public static bool isFetching<A>(this IAdNetworkState<A> state) => !state.finished;
  }
}
