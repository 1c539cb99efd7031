using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public interface IAdNetworkProvider {
    AdNetwork network { get; }

    Option<LazyVal<BannerFns>> bannerFns { get; }
    Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    Option<LazyVal<RewardedFns>> rewardedFns { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }

    AdNetworkSignals signals { get; }
  }
}
