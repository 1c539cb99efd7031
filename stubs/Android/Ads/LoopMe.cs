// Stand-in for the maker's LoopMe bridge (com.lorvarel.loopme): UnityBridge and the banner and interstitial it makes.
using UnityEngine;
using Android.Ads;
using Android.java.lang;

namespace Android.com.lorvarel.loopme {
  public static class UnityBridge {
    // Gender comes as the library's toJava() gives it; gender and year of birth may be null.
    public static Banner createBanner(string appKey, bool isTop, object gender, Integer yearOfBirth, AndroidJavaProxy listener) =>
      new(listener, appKey, isTop, gender, yearOfBirth, listener);
    public static Interstitial createInterstitial(string appKey, AndroidJavaProxy listener) => new(listener, appKey, listener);
  }

  public class Banner : StandardBanner {
    internal Banner(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
    protected override void loaded(bool filled) { if (filled) call("onAdLoadSucceeded"); else call("onAdLoadFailed", "No ads found"); }
  }

  // Interstitial and rewarded app keys alike: a show reports the reward action before the dismissal.
  public class Interstitial : StandardInterstitial {
    internal Interstitial(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
    protected override void loaded(bool filled) { if (filled) call("onAdLoadSucceeded"); else call("onAdLoadFailed", "No ads found"); }
    protected override void expired() => call("onAdExpire");
    protected override void played(bool hadAd) {
      if (!hadAd) return;
      call("onAdDisplayed");
      if (!JavaAdsFake.userSkips) call("onAdRewardActionCompleted");
      call("onAdDismissed");
    }
  }
}
