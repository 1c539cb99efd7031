/*
 * Describes one ad network's capabilities: each ad kind is an Option, so a network lacking
 * banners, interstitials, rewarded ads or an offerwall reports None, while network and signals are
 * always present.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks {
  public delegate bool HasBannerFn();

  public interface IAdNetworkProvider {
    AdNetwork network { get; }
    Option<LazyVal<BannerFns>> bannerFns { get; }
    Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    Option<LazyVal<RewardedFns>> rewardedFns { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    AdNetworkSignals signals { get; }
  }
}
