/*
 * Pairs a fixed ad network setup with a changeable waterfall state. AdWaterfallInit holds the
 * network, an action that starts fetching and an observable of ad status changes. AdWaterfallEntry
 * wraps one init together with a state. Its network comes straight from the init, and consumed is
 * true only when the state is Consumed.
 */
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public class AdWaterfallEntry<A> {
    public readonly AdWaterfallInit<A> init;
    /// <summary>
    /// The only mutable field; init stays fixed for the entry's lifetime.
    /// </summary>
    public AdWaterfallState state;

    public AdWaterfallEntry(AdWaterfallInit<A> init, AdWaterfallState state) {
      this.init = init;
      this.state = state;
    }

    public AdNetwork network => init.network;
    public bool consumed => state == AdWaterfallState.Consumed;

    public override string ToString() => $"AdWaterfallEntry[{init.network}, {state}]";
  }

  public static class AdWaterfallInit {
    /// <summary>
    /// Generic factory so A is inferred from the observable argument rather than spelled out.
    /// </summary>
    public static AdWaterfallInit<A> a<A>(
      AdNetwork network, System.Action startFetch, IObservable<IAdStatus<A>> adStatusChanged
    ) => new AdWaterfallInit<A>(network, startFetch, adStatusChanged);
  }

  public class AdWaterfallInit<A> {
    public readonly AdNetwork network;
    [NotNull] public readonly System.Action startFetch;
    [NotNull] public readonly IObservable<IAdStatus<A>> adStatusChanged;

    public AdWaterfallInit(
      AdNetwork network, [NotNull] System.Action startFetch, [NotNull] IObservable<IAdStatus<A>> adStatusChanged
    ) {
      this.network = network;
      this.startFetch = startFetch;
      this.adStatusChanged = adStatusChanged;
    }
  }
}
