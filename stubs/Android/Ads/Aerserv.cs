// Stand-in for the maker's AerServ wrapper (com.beltelor.aerserv_wrapper): its Banner and AerservInterstitial.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.aerserv_wrapper {
  public class Banner : StandardBanner {
    public Banner(string placement, bool isTop, bool preload, AndroidJavaProxy listener)
      : base("Aerserv", listener, placement, isTop, preload, listener) {}
    protected override void loaded(bool filled) => call(filled ? "onAdLoaded" : "onAdFailedToLoad");
  }

  // Interstitial and rewarded placements alike: a show reports the reward before the dismissal.
  public class AerservInterstitial : StandardInterstitial {
    public AerservInterstitial(string placement, AndroidJavaProxy listener, bool testMode)
      : base("Aerserv", listener, placement, listener, testMode) {}
    protected override void loaded(bool filled) => call(filled ? "onAdLoaded" : "onAdFailedToLoad");
    protected override void played(bool hadAd) {
      if (!hadAd) return;
      call("onOtherEvent", "AD_IMPRESSION");
      if (!JavaAdsFake.userSkips) call("onReward");
      call("onOtherEvent", "AD_DISMISSED");
    }
  }
}
