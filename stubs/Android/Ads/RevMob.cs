// Stand-in for the maker's RevMob wrapper (com.beltelor.revmob_wrapper): UnityBridge, banner.Banner,
// interstitial.Interstitial and rewarded.Rewarded.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.revmob_wrapper {
  public static class UnityBridge {
    public static void init(string appId) => Fakes.record(nameof(init), appId);
    // Gender and age come as the library's toJava() gives them.
    public static void setUserGender(object gender) => Fakes.record(nameof(setUserGender), gender);
    public static void setUserAgeRangeMin(object age) => Fakes.record(nameof(setUserAgeRangeMin), age);
  }
}

namespace Android.com.beltelor.revmob_wrapper.banner {
  public class Banner : StandardBanner {
    public Banner(string placementId, bool isTop, float widthPercentage, float heightPercentage, AndroidJavaProxy listener)
      : base(listener, placementId, isTop, widthPercentage, heightPercentage, listener) {}
    protected override void loaded(bool filled) { if (filled) call("onAdReceived"); else call("onAdNotReceived", "No ad"); }
  }
}

namespace Android.com.beltelor.revmob_wrapper.interstitial {
  public class Interstitial : StandardInterstitial {
    public Interstitial(string placementId, AndroidJavaProxy listener) : base(listener, placementId, listener) {}
    protected override void loaded(bool filled) { if (filled) call("onAdReceived"); else call("onAdNotReceived", "No ad"); }
    protected override void played(bool hadAd) { if (hadAd) { call("onAdDisplayed"); call("onAdDismissed"); } }
  }
}

namespace Android.com.beltelor.revmob_wrapper.rewarded {
  public class Rewarded : StandardInterstitial {
    public Rewarded(string placementId, AndroidJavaProxy listener) : base(listener, placementId, listener) {}
    protected override void loaded(bool filled) { if (filled) call("onAdReceived"); else call("onAdNotReceived", "No ad"); }
    protected override void played(bool hadAd) {
      if (!hadAd) return;
      call("onAdDisplayed");
      if (!JavaAdsFake.userSkips) call("onRewardedVideoCompleted");
      call("onAdDismissed");
    }
  }
}
