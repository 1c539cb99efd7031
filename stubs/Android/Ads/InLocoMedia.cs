// Stand-in for the maker's In Loco Media ads adapter (com.beltelor.inlocomedia_unity_adapter): Media, Banner and Interstitial.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.inlocomedia_unity_adapter {
  public static class Media {
    public static void init(string appId, bool logging, string[] testDeviceIds) =>
      Fakes.record(nameof(init), appId, logging, testDeviceIds);
  }

  public class Banner : StandardBanner {
    public Banner(bool isTop, bool preload, AndroidJavaProxy listener) : base(listener, isTop, preload, listener) {}
    public bool isLoaded() => hasAd;
    protected override void loaded(bool filled) { if (filled) call("onAdViewReady", this); else call("onAdError", this, "NO_FILL"); }
  }

  public class Interstitial : Ad {
    public Interstitial(AndroidJavaProxy listener) : base(listener, listener) {}
    public void loadAd() => startLoad();
    public void show() => startShow();
    protected override void loaded(bool filled) { if (filled) call("onAdReady", this); else call("onAdError", this, "NO_FILL"); }
    protected override void played(bool hadAd) { if (hadAd) { call("onAdOpened", this); call("onAdClosed", this); } }
  }
}
