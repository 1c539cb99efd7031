// Stand-in for the maker's Smaato bridge (com.beltelor.smaato): its Banner, and the Interstitial and Video over
// Smaato's SDK, which call the SDK's own listeners (com.smaato.soma.*).
using UnityEngine;
using Android.Ads;
using Android.android.app;

namespace Android.com.beltelor.smaato {
  public class Banner : StandardBanner {
    public Banner(
      Activity activity, int publisherId, int adSpaceId, bool isTop, string keywordList, string searchQuery, bool coppa,
      int reloadFrequency, bool locationUpdate, bool preload, AndroidJavaProxy listener, AndroidJavaProxy stateListener
    ) : base(listener, activity, publisherId, adSpaceId, isTop, keywordList, searchQuery, coppa, reloadFrequency,
      locationUpdate, preload, listener, stateListener) {}

    protected override void loaded(bool filled) => call(filled ? "onBannerReady" : "onNoFill");
  }

  public class Interstitial : StandardInterstitial {
    public Interstitial(Activity activity, int publisherId, int adSpaceId, AndroidJavaProxy listener)
      : base(listener, activity, publisherId, adSpaceId, listener) {}

    protected override void loaded(bool filled) => call(filled ? "onReadyToShow" : "onFailedToLoadAd");
    protected override void played(bool hadAd) { if (hadAd) { call("onWillShow"); call("onWillClose"); } }
  }

  public class Video : StandardInterstitial {
    public Video(Activity activity, int publisherId, int adSpaceId, AndroidJavaProxy listener)
      : base(listener, activity, publisherId, adSpaceId, listener) {}

    protected override void loaded(bool filled) => call(filled ? "onReadyToShow" : "onFailedToLoadAd");
    protected override void played(bool hadAd) { if (hadAd) { call("onWillShow"); call("onWillClose"); } }
  }
}
