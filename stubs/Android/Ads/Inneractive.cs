// Stand-in for the maker's Inneractive bridge (com.beltelor.inneractive): UnityBridge and the banner and interstitial it makes.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.inneractive {
  public static class UnityBridge {
    // The listeners' failed(int) code for no fill.
    internal const int NO_FILL = 0;
    public static void init() => Fakes.record(nameof(init));
    public static void setVideoTestMode(bool enabled) => Fakes.record(nameof(setVideoTestMode), enabled);
    public static void setLogLevel(int level) => Fakes.record(nameof(setLogLevel), level);

    // Age and gender come as the library's toJava() gives them.
    public static banner.Banner createBanner(
      string appId, bool isTop, AndroidJavaProxy listener, int refreshInterval, object age, object gender,
      string zipCode, string keywords, bool preload
    ) => new(listener, appId, isTop, listener, refreshInterval, age, gender, zipCode, keywords, preload);

    public static interstitial.Interstitial createInterstitial(
      string appId, object age, object gender, string zipCode, string keywords, AndroidJavaProxy listener,
      bool isPortrait, int skipMode
    ) => new(listener, appId, age, gender, zipCode, keywords, listener, isPortrait, skipMode);
  }
}

namespace Android.com.beltelor.inneractive.banner {
  public class Banner : StandardBanner {
    internal Banner(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
    protected override void loaded(bool filled) { if (filled) call("loaded"); else call("failed", UnityBridge.NO_FILL); }
    // Not SDK API: the user opens the banner's rich media full screen, or closes it again.
    public void expand(bool expanded) => Fakes.nextFrame(() => call(expanded ? "expanded" : "collapsed"));
  }
}

namespace Android.com.beltelor.inneractive.interstitial {
  public class Interstitial : StandardInterstitial {
    internal Interstitial(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}
    protected override void loaded(bool filled) { if (filled) call("loaded"); else call("failed", UnityBridge.NO_FILL); }
    protected override void played(bool hadAd) { if (hadAd) { call("shown"); call("dismissed"); } }
  }
}
