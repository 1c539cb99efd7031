// Stand-in for the AdBuddiz Unity SDK (global AdBuddizBinding and its managers): cached interstitials and rewarded videos, on the engine's frame clock.
using System;
using UnityEngine;

public class AdBuddizBinding : MonoBehaviour {
  public enum ABLogLevel { Info, Error, Silent }

  static AdBuddizFake s => AdBuddizFake.session;
  static string error => s.publisherKey == null ? "no publisher key" : "no ad";

  public static void SetLogLevel(ABLogLevel level) {}
  public static void SetAndroidPublisherKey(string publisherKey) => s.publisherKey = publisherKey;
  public static void SetIOSPublisherKey(string publisherKey) {}
  public static void SetTestModeActive() {}

  // The SDK has no event for an ad it could not cache.
  public static void CacheAds() => s.run(AdBuddizFake.loadDelay, () => {
    if (s.publisherKey == null || AdBuddizFake.noFill) return;
    s.ad = true;
    AdBuddizManager.cached();
  });
  public static bool IsReadyToShowAd() => s.ad;
  public static void ShowAd() {
    if (!s.ad) { s.run(0, () => AdBuddizManager.failedToShow("no ad cached")); return; }
    s.ad = false;
    s.run(0, AdBuddizManager.shown, AdBuddizFake.userClicks ? AdBuddizManager.clicked : null, AdBuddizManager.hidden);
  }

  public class RewardedVideo {
    public static void Fetch() => s.run(AdBuddizFake.loadDelay, () => {
      if (s.publisherKey == null || AdBuddizFake.noFill) { AdBuddizRewardedVideoManager.failed(error); return; }
      s.rewardedVideo = true;
      AdBuddizRewardedVideoManager.fetched();
    });
    public static bool IsReadyToShow() => s.rewardedVideo;
    public static void Show() {
      if (!s.rewardedVideo) { s.run(0, () => AdBuddizRewardedVideoManager.failed(error)); return; }
      s.rewardedVideo = false;
      var completes = !AdBuddizFake.userSkips;
      s.run(0, () => AdBuddizRewardedVideoManager.ended(completes));
    }
  }
}

public class AdBuddizManager : MonoBehaviour {
  public static event Action didCacheAd, didShowAd, didClick, didHideAd;
  public static event Action<string> didFailToShowAd;

  internal static void cached() => didCacheAd?.Invoke();
  internal static void shown() => didShowAd?.Invoke();
  internal static void hidden() => didHideAd?.Invoke();
  internal static void clicked() => didClick?.Invoke();
  internal static void failedToShow(string error) => didFailToShowAd?.Invoke(error);
}

public class AdBuddizRewardedVideoManager : MonoBehaviour {
  public static event Action didFetch, didComplete, didNotComplete;
  public static event Action<string> didFail;

  internal static void fetched() => didFetch?.Invoke();
  internal static void failed(string error) => didFail?.Invoke(error);
  internal static void ended(bool completed) => (completed ? didComplete : didNotComplete)?.Invoke();
}

// Not AdBuddiz API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
// cached lives on a hidden object, made on first use, that EngineHost.reset() destroys.
public sealed class AdBuddizFake : AdSdkFake {
  public static bool noFill;           // nothing gets cached; a rewarded fetch ends in didFail
  public static float loadDelay = .5f; // seconds on the frame clock from a cache or fetch to its event
  public static bool userSkips;        // rewarded videos end in didNotComplete
  public static bool userClicks;       // interstitials are clicked while they show

  static AdBuddizFake s_Session;
  public static AdBuddizFake session { get {
    if (!s_Session) { var go = new GameObject("AdBuddiz (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<AdBuddizFake>(); }
    return s_Session;
  } }

  public string publisherKey { get; internal set; }
  public bool ad { get; internal set; }
  public bool rewardedVideo { get; internal set; }

}
