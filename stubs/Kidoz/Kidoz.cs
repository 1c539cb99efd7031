// Stand-in for the KIDOZ Unity SDK (KidozSDK, with the maker's additions): its panel, feed, banner, interstitial and rewarded ads, on the engine's frame clock.
using System;
using UnityEngine;

namespace KidozSDK {
  #pragma warning disable 67 // events the fake has no cause to raise
  public class Kidoz : MonoBehaviour {
    public enum PANEL_TYPE { BOTTOM, TOP, LEFT, RIGHT }
    public enum HANDLE_POSITION { START, CENTER, END }
    public enum BANNER_POSITION { TOP, BOTTOM }

    public static event Action<string> viewOpened, viewClosed, feedReady, playerOpen, playerClose;
    public static event Action<string> panelExpand, panelCollapse, panelReady;
    public static event Action<string> bannerReady, bannerClose, bannerError, bannerContentLoaded, bannerContentLoadFailed;
    public static event Action<string> interstitialOpen, interstitialReady, interstitialClose, interstitialOnLoadFail, interstitialOnNoOffers;
    public static event Action<string> rewardedReady, rewardedOnLoadFail, rewardedOnNoOffers, rewardedClose, onRewardedDone, onRewardedVideoStarted;
    public static event Action<string> videoUnitReady, videoUnitOpen, videoUnitClose, flexiViewHide, flexiViewReady, flexiViewShow;

    // Status codes of the int-returning calls.
    const int OK = 0, NOT_INITIALIZED = 1, NOT_READY = 2;

    static KidozFake s => KidozFake.session;

    // The maker's hooks into the SDK: nothing to add to a fake.
    public static void lorvarelAdditions() {}
    public static void lorvarelPanelTypeModified() {}

    public static void init(string publisherID, string securityToken) => s.publisherID = publisherID;

    public static void showFeedView() {
      if (s.initialized) s.run(0, () => viewOpened?.Invoke(""), () => viewClosed?.Invoke(""));
    }

    public static int addPanelToView(PANEL_TYPE panelType, HANDLE_POSITION handlePosition) {
      if (!s.initialized) return NOT_INITIALIZED;
      s.panel = (panelType, handlePosition);
      s.run(KidozFake.loadDelay, () => panelReady?.Invoke(""));
      return OK;
    }
    public static int changePanelVisibility(bool visible) {
      if (s.panel == null) return NOT_READY;
      s.panelVisible = visible;
      return OK;
    }
    public static void expandPanelView() { if (s.panel != null) s.run(0, () => panelExpand?.Invoke("")); }
    public static void collapsePanelView() { if (s.panel != null) s.run(0, () => panelCollapse?.Invoke("")); }

    /// <summary>
    /// Position and autoShow are ignored in this stub; the SDK places the banner there and can show
    /// it once loaded.
    /// </summary>
    public static void loadBanner(bool autoShow, BANNER_POSITION position) {
      if (!s.initialized) return;
      s.run(KidozFake.loadDelay, () => {
        if (KidozFake.noFill) bannerError?.Invoke("no fill"); else bannerReady?.Invoke("");
      });
    }
    /// <summary>
    /// Both are empty here, so no banner shows or hides; the SDK shows and hides its banner view.
    /// </summary>
    public static void showBanner() {}
    public static void hideBanner() {}

    public static bool getIsInterstitialLoaded() => s.interstitial;
    public static int loadInterstitialAd(bool autoShow) {
      if (!s.initialized) return NOT_INITIALIZED;
      s.run(KidozFake.loadDelay, () => {
        if (KidozFake.noFill) { interstitialOnNoOffers?.Invoke(""); return; }
        s.interstitial = true;
        interstitialReady?.Invoke("");
        if (autoShow) showInterstitial();
      });
      return OK;
    }
    public static int showInterstitial() {
      if (!s.interstitial) return NOT_READY;
      s.interstitial = false;
      s.run(0, () => interstitialOpen?.Invoke(""), () => interstitialClose?.Invoke(""));
      return OK;
    }

    public static bool getIsRewardedLoaded() => s.rewarded;
    public static int loadRewardedAd(bool autoShow) {
      if (!s.initialized) return NOT_INITIALIZED;
      s.run(KidozFake.loadDelay, () => {
        if (KidozFake.noFill) { rewardedOnNoOffers?.Invoke(""); return; }
        s.rewarded = true;
        rewardedReady?.Invoke("");
        if (autoShow) showRewarded();
      });
      return OK;
    }
    public static int showRewarded() {
      if (!s.rewarded || KidozFake.showFails) return NOT_READY;
      s.rewarded = false;
      s.run(0,
        () => onRewardedVideoStarted?.Invoke(""),
        KidozFake.userSkips ? null : () => onRewardedDone?.Invoke(""),
        () => rewardedClose?.Invoke("")
      );
      return OK;
    }
  }
  #pragma warning restore 67

  // Not KIDOZ API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
  // loaded lives on a hidden object, made on first use, that EngineHost.reset() destroys.
  public sealed class KidozFake : AdSdkFake {
    public static bool noFill;           // loads end in "no offers" (the banner in bannerError)
    public static float loadDelay = .5f; // seconds on the frame clock from a load to its event
    public static bool userSkips;        // rewarded ads are closed before onRewardedDone
    public static bool showFails;        // showRewarded returns an error status and shows nothing

    static KidozFake s_Session;
    public static KidozFake session { get {
      if (!s_Session) { var go = new GameObject("KIDOZ"); DontDestroyOnLoad(go); s_Session = go.AddComponent<KidozFake>(); }
      return s_Session;
    } }

    public string publisherID { get; internal set; }
    public bool initialized => publisherID != null;
    public (Kidoz.PANEL_TYPE type, Kidoz.HANDLE_POSITION handle)? panel { get; internal set; }
    public bool panelVisible { get; internal set; }
    public bool interstitial { get; internal set; }
    public bool rewarded { get; internal set; }

  }
}

namespace KIDOZNativeInterface {
  public class KIDOZNoOpInterface {
    // The maker's hook into the SDK: nothing to add to a fake.
    public static void lorvarelAdditions() {}
  }
}
