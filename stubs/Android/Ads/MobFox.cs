// Stand-in for MobFox's InterstitialAd (com.mobfox.sdk.interstitialads) and the maker's MobFox banner (com.beltelor.mobfox).
using UnityEngine;
using Android.Ads;
using Android.android.app;
using Android.java.lang;

namespace Android.com.mobfox.sdk.interstitialads {
  public class InterstitialAd : Ad {
    public InterstitialAd(Activity activity) : base(null, activity) {}

    public void setListener(AndroidJavaProxy listener) => this.listener = listener;
    /// <summary>
    /// The hash is ignored in this stub, while the MobFox SDK uses it to name the inventory its ad
    /// requests are for.
    /// </summary>
    public void setInventoryHash(string hash) {}
    public void load() => startLoad();
    public void show() => startShow();

    protected override void loaded(bool filled) {
      if (filled) call("onInterstitialLoaded", this); else call("onInterstitialFailed", this, new Throwable("No Ad Available"));
    }
    protected override void played(bool hadAd) {
      if (hadAd) { call("onInterstitialShown", this); call("onInterstitialClosed", this); }
    }
  }
}

namespace Android.com.beltelor.mobfox {
  public class LORVARELBanner : StandardBanner {
    public LORVARELBanner(AndroidJavaProxy listener, string propertyId, int width, int height, bool isTop, bool preload)
      : base(listener, listener, propertyId, width, height, isTop, preload) {}

    protected override void loaded(bool filled) { if (filled) call("onBannerLoaded", this); else call("onNoFill", this); }
  }
}
