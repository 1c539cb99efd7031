// Stand-in for the maker's AerServ wrapper (com.beltelor.aerserv_wrapper): its Banner and AerservInterstitial.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.aerserv_wrapper {
  public class Banner : StandardBanner {
    public Banner(string placement, bool isTop, bool preload, AndroidJavaProxy listener)
      : base(listener, placement, isTop, preload, listener) {}
    protected override void loaded(bool filled) => call(filled ? "onAdLoaded" : "onAdFailedToLoad");
  }

  // Interstitial and rewarded placements alike: a show reports the reward before the dismissal.
  public class AerservInterstitial : StandardInterstitial {
    public AerservInterstitial(string placement, AndroidJavaProxy listener, bool testMode)
      : base(listener, placement, listener, testMode) {}
    protected override void loaded(bool filled) => call(filled ? "onAdLoaded" : "onAdFailedToLoad");
    protected override void played(bool hadAd) {
      if (!hadAd) return;
      if (!JavaAdsFake.userSkips) call("onReward");
      call("onOtherEvent", "AD_DISMISSED");
    }
  }
}
