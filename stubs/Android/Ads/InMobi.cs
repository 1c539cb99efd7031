// Stand-in for the maker's InMobi bridge (com.lorvarel.inmobi): UnityBridge and the banner and interstitial it makes.
using UnityEngine;
using Android.Ads;

namespace Android.com.lorvarel.inmobi {
  public static class UnityBridge {
    public static void init(string accountId) => Fakes.record(nameof(init), accountId);
    public static string getVersion() => "1.0";
    public static void setLogLevel(int level) => Fakes.record(nameof(setLogLevel), level);
    public static void setAge(object age) => Fakes.record(nameof(setAge), age);
    public static void setGender(object gender) => Fakes.record(nameof(setGender), gender);

    public static Banner createBanner(
      long placementId, bool isTop, int width, int height, int refreshInterval, bool preload, AndroidJavaProxy listener
    ) => new(listener, placementId, isTop, width, height, refreshInterval, preload, listener);

    public static Interstitial createInterstitial(long placementId, AndroidJavaProxy listener) =>
      new(listener, placementId, listener);
  }

  public class Banner : StandardBanner {
    internal Banner(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
    protected override void loaded(bool filled) {
      if (filled) call("onAdLoadSucceeded"); else call("onAdLoadFailed", Interstitial.NO_FILL, "No fill");
    }
  }

  // Interstitial and rewarded placements alike: a show reports the reward action before the dismissal.
  public class Interstitial : StandardInterstitial {
    // InMobiAdRequestStatus.StatusCode.NO_FILL, by ordinal.
    internal const int NO_FILL = 1;
    internal Interstitial(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}

    protected override void loaded(bool filled) {
      if (filled) call("onAdLoadSucceeded"); else call("onAdLoadFailed", NO_FILL, "No fill");
    }
    protected override void played(bool hadAd) {
      if (!hadAd) { call("onAdDisplayFailed"); return; }
      call("onAdWillDisplay"); call("onAdDisplayed");
      if (!JavaAdsFake.userSkips) call("onAdRewardActionCompleted");
      call("onAdDismissed");
    }
  }
}
