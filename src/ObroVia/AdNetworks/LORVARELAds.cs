/*
 * Facade over ad display for the whole app: interstitial, rewarded and banner calls each take an
 * analytics screen name and return an Option, so None means nothing was shown. Rewarded
 * availability and the showing banner's network are exposed as reactive values callers can observe
 * instead of polling.
 */
using System;
using Smooth.Dispose;
using Smooth.Pools;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;
using Object = UnityEngine.Object;

namespace com.beltelor.ObroVia.AdNetworks {
  public delegate void TryCacheInterstitialFn();

  public interface LORVARELAds {
    IDisposableTracker tracker { get; }
    Option<AdNetwork> showInterstitial(string analyticsScreenName);

    IRxVal<bool> rewardedAdAvailable { get; }
    Option<RewardedAdResult> showRewarded(string analyticsScreenName);

    bool bannerLoaded { get; }
    IRxVal<Option<AdNetwork>> bannerShowing { get; }
    Option<AdNetwork> showBanner(string analyticsScreenName);
    void hideBanner();

    /// <summary>
    /// Answers per network, so callers can check one network without touching the others.
    /// </summary>
    bool networkInitialized(AdNetwork network);

    void suicide();
    bool suicided { get; }

    AdNetworkSignals signals { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
  }
}
