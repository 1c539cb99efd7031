// Stand-in for the maker's YouAPPi bridge (com.lorvarel.youappi_bridge): YouAppiBridge and its Interstitial,
// InterstitialVideo and Rewarded ads.
using UnityEngine;
using Android.Ads;

namespace Android.com.lorvarel.youappi_bridge {
  public static class YouAppiBridge {
    // The SDK as the init callback gets it.
    public class Init { internal Init() {} }

    // Calls back (a com.beltelor.tlplib.fns.Act1) with the SDK on the next frame.
    public static void init(string appToken, AndroidJavaProxy onInit) {
      Fakes.record(nameof(init), appToken, onInit);
      Fakes.nextFrame(() => onInit.Invoke("run", new object[] { new Init() }));
    }

    public static void enableYouAPPiLogging(Init init, AndroidJavaProxy listener) =>
      Fakes.record(nameof(enableYouAPPiLogging), init, listener);
  }

  // What the three ad kinds share: the listener calls of YouAPPi's base ad listener.
  public abstract class YouAppiAd : StandardInterstitial {
    protected YouAppiAd(YouAppiBridge.Init init, AndroidJavaProxy listener, string adUnitId)
      : base(listener, init, listener, adUnitId) {}

    protected override void loaded(bool filled) => call(filled ? "onLoadSuccess" : "onNoFill");
    protected override void expired() => call("onAdExpired");
    protected override void played(bool hadAd) {
      if (!hadAd) { call("onShowFailure", "AD_NOT_READY", ""); return; }
      call("onAdStarted");
      playVideo();
      call("onCardShow"); call("onCardClose"); call("onAdEnded");
    }
    protected virtual void playVideo() {}
  }
}

namespace Android.com.lorvarel.youappi_bridge.Interstitial {
  public class Interstitial : YouAppiAd {
    public Interstitial(YouAppiBridge.Init init, AndroidJavaProxy listener, string adUnitId) : base(init, listener, adUnitId) {}
  }
}

namespace Android.com.lorvarel.youappi_bridge.InterstitialVideo {
  public class InterstitialVideo : YouAppiAd {
    public InterstitialVideo(YouAppiBridge.Init init, AndroidJavaProxy listener, string adUnitId) : base(init, listener, adUnitId) {}
    protected override void playVideo() { call("onVideoStart"); call("onVideoEnd"); }
  }
}

namespace Android.com.lorvarel.youappi_bridge.Rewarded {
  public class Rewarded : YouAppiAd {
    public Rewarded(YouAppiBridge.Init init, AndroidJavaProxy listener, string adUnitId) : base(init, listener, adUnitId) {}
    protected override void playVideo() {
      call("onVideoStart");
      if (JavaAdsFake.userSkips) { call("onVideoSkipped", 0); return; }
      call("onVideoEnd"); call("onRewarded");
    }
  }
}
