using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  // What an ad network says about its ad.
  public interface IAdStatus<A> {}

  public abstract class AdStatus<A> : IAdStatus<A> {
    AdStatus() {}

    public sealed class GotAd : AdStatus<A> {
      public readonly A value;
      GotAd(A value) { this.value = value; }
      public static IAdStatus<A> a(A value) => new GotAd(value);
      public override string ToString() => $"GotAd({value})";
    }

    public sealed class Failure : AdStatus<A> {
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

  // Where the waterfall is with one network.
  public abstract class AdNetworkState<A> : IAdNetworkState<A> {
    public abstract Option<A> value { get; }
    public abstract bool finished { get; }

    // A fetch was asked for and is running.
    public sealed class Started : AdNetworkState<A> {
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

    public sealed class Ready : AdNetworkState<A> {
      readonly A ad;
      public Ready(A ad) { this.ad = ad; }
      public override Option<A> value => ad.some();
      public override bool finished => true;
    }

    public sealed class NoAd : AdNetworkState<A> {
      public static readonly NoAd instance = new NoAd();
      public override Option<A> value => Option<A>.None;
      public override bool finished => true;
    }

    // The ad was taken for showing and is not consumed yet.
    public sealed class Retrieved : AdNetworkState<A> {
      public static readonly Retrieved instance = new Retrieved();
      public override Option<A> value => Option<A>.None;
      public override bool finished => false;
    }

    public override string ToString() => GetType().Name;
  }
}
