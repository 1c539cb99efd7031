// Stand-in for the maker's generated Mobvista binding (com.generated.mobvista.MobvistaBinding) and the interstitial
// and rewarded video objects it makes.
using UnityEngine;
using Android.Ads;
using Android.android.app;
using Android.android.content;

namespace Android.com.generated.mobvista {
  public static class MobvistaBinding {
    public static void _init(Context context, string appId, string appKey) => Fakes.record(nameof(_init), context, appId, appKey);
    public static Interstitial _interstitial(Activity activity, string unitId, AndroidJavaProxy listener) =>
      new(listener, activity, unitId, listener);
    public static Rewarded _rewarded(Activity activity, string unitId, AndroidJavaProxy listener) =>
      new(unitId, listener, activity, unitId, listener);

    public class Interstitial : StandardInterstitial {
      internal Interstitial(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
      protected override void loaded(bool filled) {
        if (filled) call("onInterstitialLoadSuccess"); else call("onInterstitialLoadFail", "no fill");
      }
      protected override void played(bool hadAd) {
        if (hadAd) { call("onInterstitialShowSuccess"); call("onInterstitialClosed"); }
        else call("onInterstitialShowFail", "not ready");
      }
    }

    // onAdClose tells whether it was watched to the end, with the reward.
    public class Rewarded : StandardInterstitial {
      readonly string unitId;
      internal Rewarded(string unitId, AndroidJavaProxy listener, params object[] args) : base(listener, args) {
        this.unitId = unitId;
      }
      protected override void loaded(bool filled) {
        if (filled) call("onVideoLoadSuccess", unitId); else call("onVideoLoadFail", "no fill");
      }
      protected override void played(bool hadAd) {
        if (hadAd) { call("onAdShow"); call("onAdClose", !JavaAdsFake.userSkips, "reward", 1f); }
        else call("onShowFail", "not ready");
      }
    }
  }
}
