// Stand-in for the maker's AppLovin banner wrapper (com.beltelor.applovin_wrapper.banner.Banner).
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.applovin_wrapper.banner {
  public class Banner : StandardBanner {
    public Banner(bool isTop, AndroidJavaProxy listener) : base(listener, isTop, listener) {}
    protected override void loaded(bool filled) => call(filled ? "onAdReceived" : "onNoFill");
  }
}
