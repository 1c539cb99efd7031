// Stand-in for the maker's AppNext adapter (com.beltelor.appnext_unity_adapter): AppNextAdBridge, AppNextInterstitial,
// AppNextRewardedVideo and AppNextBanner.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.appnext_unity_adapter {
  public static class AppNextAdBridge {
    public static void init() => Fakes.record(nameof(init));
  }

  // What AppNextInterstitial and AppNextRewardedVideo share: ready(), load() and show().
  public abstract class AppNextAd : Ad {
    readonly string placementId;
    protected AppNextAd(string placementId, AndroidJavaProxy listener)
      : base(listener, placementId, listener) { this.placementId = placementId; }

    public bool ready() => hasAd;
    public void load() => startLoad();
    public void show() => startShow();
    protected override void loaded(bool filled) { if (filled) call("adLoaded", placementId); else call("noAd"); }
  }

  public class AppNextInterstitial : AppNextAd {
    AppNextInterstitial(string placementId, AndroidJavaProxy listener) : base(placementId, listener) {}
    public static AppNextInterstitial create(string placementId, AndroidJavaProxy listener) => new(placementId, listener);
    protected override void played(bool hadAd) { if (hadAd) { call("adOpened"); call("adClosed"); } }
  }

  public class AppNextRewardedVideo : AppNextAd {
    AppNextRewardedVideo(string placementId, AndroidJavaProxy listener) : base(placementId, listener) {}
    public static AppNextRewardedVideo create(string placementId, AndroidJavaProxy listener) => new(placementId, listener);
    protected override void played(bool hadAd) { if (!hadAd) return;
      call("adOpened");
      if (!JavaAdsFake.userSkips) call("videoEnded");
      call("adClosed"); }
  }

  public class AppNextBanner : StandardBanner {
    public AppNextBanner(bool isTop, string placementId, AndroidJavaProxy listener)
      : base(listener, isTop, placementId, listener) {}
    protected override void loaded(bool filled) { if (filled) call("loaded"); else call("error", "No Ads"); }
  }
}
