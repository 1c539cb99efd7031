// Stand-in for the Chartboost Unity SDK (ChartboostSDK): settings, the Chartboost object, cached interstitials and rewarded videos, on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK {
  // An enum here, not a class as in the SDK: the code declares its locations as constants.
  public enum CBLocation { Default }
  public enum CBImpressionError { NoAdFound, SessionNotStarted }
  public enum CBClickError {}

  public class CBSettings : ScriptableObject {
    static CBSettings s_Instance;
    public static CBSettings Instance => s_Instance ? s_Instance : s_Instance = CreateInstance<CBSettings>();

    string androidAppId, amazonAppId;
    int androidPlatformIndex;

    public void SetIOSAppId(string id) {}
    public void SetIOSAppSecret(string secret) {}
    public void SetAndroidAppId(string id) => androidAppId = id;
    public void SetAndroidAppSecret(string secret) {}
    public void SetAmazonAppId(string id) => amazonAppId = id;
    public void SetAmazonAppSecret(string secret) {}
    // 0: Google Play, 1: Amazon.
    public void SetAndroidPlatformIndex(int index) => androidPlatformIndex = index;

    internal string selectedAndroidAppId => androidPlatformIndex == 1 ? amazonAppId : androidAppId;
  }

  #pragma warning disable 67 // events the fake has no cause to raise
  // The SDK starts when this component wakes, with the app chosen in CBSettings.
  public class Chartboost : MonoBehaviour {
    public static event Action<CBLocation> didCacheInterstitial, didDisplayInterstitial, didDismissInterstitial, didCloseInterstitial, didClickInterstitial;
    public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
    public static event Action<CBLocation> didCacheRewardedVideo, didDisplayRewardedVideo, didDismissRewardedVideo, didCloseRewardedVideo, didClickRewardedVideo;
    public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
    public static event Action<CBLocation, int> didCompleteRewardedVideo;
    public static event Action<CBLocation, CBClickError> didFailToRecordClick;
    public static event Action<CBLocation> didCacheInPlay;
    public static event Action<CBLocation, CBImpressionError> didFailToLoadInPlay;

    static ChartboostFake s => ChartboostFake.session;

    void Awake() {
      if (s.started) return;
      s.appId = CBSettings.Instance.selectedAndroidAppId;
      s.started = true;
    }

    public static void setAutoCacheAds(bool autoCacheAds) => s.autoCacheAds = autoCacheAds;

    public static void cacheInterstitial(CBLocation location) => cache(s.interstitials, location, false, null);
    public static bool hasInterstitial(CBLocation location) => s.interstitials.Contains(location);
    public static void showInterstitial(CBLocation location) {
      if (!s.interstitials.Remove(location)) { cache(s.interstitials, location, false, () => showInterstitial(location)); return; }
      s.run(0,
        () => didDisplayInterstitial?.Invoke(location),
        ChartboostFake.userClicks ? () => didClickInterstitial?.Invoke(location) : null,
        () => didCloseInterstitial?.Invoke(location),
        () => didDismissInterstitial?.Invoke(location)
      );
      if (s.autoCacheAds) cacheInterstitial(location);
    }

    public static void cacheRewardedVideo(CBLocation location) => cache(s.rewardedVideos, location, true, null);
    public static bool hasRewardedVideo(CBLocation location) => s.rewardedVideos.Contains(location);
    public static void showRewardedVideo(CBLocation location) {
      if (!s.rewardedVideos.Remove(location)) { cache(s.rewardedVideos, location, true, () => showRewardedVideo(location)); return; }
      s.run(0,
        () => didDisplayRewardedVideo?.Invoke(location),
        ChartboostFake.userSkips ? null : () => didCompleteRewardedVideo?.Invoke(location, ChartboostFake.rewardAmount),
        () => didCloseRewardedVideo?.Invoke(location),
        () => didDismissRewardedVideo?.Invoke(location)
      );
      if (s.autoCacheAds) cacheRewardedVideo(location);
    }

    // A show of an ad not cached first caches it, then shows it.
    static void cache(HashSet<CBLocation> cached, CBLocation location, bool rewarded, Action thenShow) =>
      s.run(ChartboostFake.loadDelay, () => {
        var error = !s.started ? CBImpressionError.SessionNotStarted : ChartboostFake.noFill ? CBImpressionError.NoAdFound : (CBImpressionError?) null;
        if (error is { } e) {
          if (rewarded) didFailToLoadRewardedVideo?.Invoke(location, e); else didFailToLoadInterstitial?.Invoke(location, e);
          return;
        }
        cached.Add(location);
        if (rewarded) didCacheRewardedVideo?.Invoke(location); else didCacheInterstitial?.Invoke(location);
        thenShow?.Invoke();
      });
  }
  #pragma warning restore 67

  // Not Chartboost API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
  // cached lives on a hidden object, made on first use, that EngineHost.reset() destroys.
  public sealed class ChartboostFake : AdSdkFake {
    public static bool noFill;           // caches fail with CBImpressionError.NoAdFound
    public static float loadDelay = .5f; // seconds on the frame clock from a cache to its event
    public static bool userSkips;        // rewarded videos are closed before didCompleteRewardedVideo
    public static bool userClicks;       // interstitials are clicked while they show
    public static int rewardAmount = 1;  // the reward that didCompleteRewardedVideo reports

    static ChartboostFake s_Session;
    public static ChartboostFake session { get {
      if (!s_Session) { var go = new GameObject("Chartboost (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<ChartboostFake>(); }
      return s_Session;
    } }

    // Set when a Chartboost component wakes.
    public bool started { get; internal set; }
    public string appId { get; internal set; }
    public bool autoCacheAds { get; internal set; } = true;
    internal readonly HashSet<CBLocation> interstitials = new(), rewardedVideos = new();

  }
}
