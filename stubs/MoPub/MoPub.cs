// Stand-in for the MoPub Unity SDK, 4.x (global MoPub, MoPubManager): banners, interstitials and rewarded videos by ad unit id, on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MoPubAdPosition { TopCenter, BottomCenter }

public class MoPubMediationSetting : Dictionary<string, object> {}

#pragma warning disable 67 // events the fake has no cause to raise (banner clicks, expanding)
public class MoPubManager : MonoBehaviour {
  public class RewardedVideoData {
    public readonly string adUnitId, currencyType;
    public readonly float amount;
    public RewardedVideoData(string adUnitId, string currencyType, float amount) {
      this.adUnitId = adUnitId; this.currencyType = currencyType; this.amount = amount;
    }
    public override string ToString() => $"adUnitId: {adUnitId}, currencyType: {currencyType}, amount: {amount}";
  }

  public static event Action<float> onAdLoadedEvent;
  public static event Action<string> onAdFailedEvent, onAdClickedEvent, onAdExpandedEvent, onAdCollapsedEvent;
  public static event Action<string> onInterstitialLoadedEvent, onInterstitialFailedEvent, onInterstitialShownEvent;
  public static event Action<string> onInterstitialClickedEvent, onInterstitialDismissedEvent, onInterstitialExpiredEvent;
  public static event Action<string> onRewardedVideoLoadedEvent, onRewardedVideoFailedEvent, onRewardedVideoExpiredEvent;
  public static event Action<string> onRewardedVideoShownEvent, onRewardedVideoFailedToPlayEvent, onRewardedVideoClosedEvent;
  public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;

  static MoPubFake s => MoPubFake.session;

  internal static void loadBanner(string adUnitId) => s.run(MoPubFake.loadDelay, () => {
    if (!s.banners.Contains(adUnitId)) return;
    if (MoPubFake.noFill) onAdFailedEvent?.Invoke(adUnitId); else onAdLoadedEvent?.Invoke(MoPubFake.bannerHeight);
  });

  internal static void loadInterstitial(string adUnitId) => s.run(MoPubFake.loadDelay, () => {
    if (MoPubFake.noFill) { onInterstitialFailedEvent?.Invoke(adUnitId); return; }
    s.interstitials.Add(adUnitId);
    onInterstitialLoadedEvent?.Invoke(adUnitId);
  });
  internal static void showInterstitial(string adUnitId) {
    if (!s.interstitials.Remove(adUnitId)) return;
    s.run(0,
      () => onInterstitialShownEvent?.Invoke(adUnitId),
      MoPubFake.userClicks ? () => onInterstitialClickedEvent?.Invoke(adUnitId) : null,
      () => onInterstitialDismissedEvent?.Invoke(adUnitId)
    );
  }

  internal static void expire() {
    foreach (var id in s.interstitials) onInterstitialExpiredEvent?.Invoke(id);
    foreach (var id in s.rewardedVideos) onRewardedVideoExpiredEvent?.Invoke(id);
    foreach (var id in s.banners) onAdFailedEvent?.Invoke(id);
    s.interstitials.Clear();
    s.rewardedVideos.Clear();
  }

  internal static void loadRewardedVideo(string adUnitId) => s.run(MoPubFake.loadDelay, () => {
    if (MoPubFake.noFill || !s.rewardedVideoInitialized) { onRewardedVideoFailedEvent?.Invoke(adUnitId); return; }
    s.rewardedVideos.Add(adUnitId);
    onRewardedVideoLoadedEvent?.Invoke(adUnitId);
  });
  internal static void showRewardedVideo(string adUnitId) {
    if (MoPubFake.showFails || !s.rewardedVideos.Remove(adUnitId)) { s.run(0, () => onRewardedVideoFailedToPlayEvent?.Invoke(adUnitId)); return; }
    var reward = MoPubFake.userSkips ? null : new RewardedVideoData(adUnitId, MoPubFake.rewardCurrency, MoPubFake.rewardAmount);
    s.run(0,
      () => onRewardedVideoShownEvent?.Invoke(adUnitId),
      reward == null ? null : () => onRewardedVideoReceivedRewardEvent?.Invoke(reward),
      () => onRewardedVideoClosedEvent?.Invoke(adUnitId)
    );
  }
}
#pragma warning restore 67

public class MoPub {
  static MoPubFake s => MoPubFake.session;

  /// <summary>
  /// Only records the ids here; the SDK loads the network plugins for those ad units.
  /// </summary>
  public static void loadBannerPluginsForAdUnits(string[] adUnitIds) => s.plugins.UnionWith(adUnitIds);
  public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) => s.plugins.UnionWith(adUnitIds);
  public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds) => s.plugins.UnionWith(adUnitIds);

  // A banner loads as soon as it is created.
  public static void createBanner(string adUnitId, MoPubAdPosition position) {
    s.banners.Add(adUnitId);
    MoPubManager.loadBanner(adUnitId);
  }
  /// <summary>
  /// Empty here; the SDK shows or hides the banner by shouldShow.
  /// </summary>
  public static void showBanner(string adUnitId, bool shouldShow) {}
  public static void destroyBanner(string adUnitId) => s.banners.Remove(adUnitId);

  /// <summary>
  /// Keywords are ignored here; the SDK sends them with the request.
  /// </summary>
  public static void requestInterstitialAd(string adUnitId, string keywords = "") => MoPubManager.loadInterstitial(adUnitId);
  public static void showInterstitialAd(string adUnitId) => MoPubManager.showInterstitial(adUnitId);

  public static void initializeRewardedVideo() => s.rewardedVideoInitialized = true;
  /// <summary>
  /// Only the ad unit id is used here; the SDK sends the settings, keywords, location and customer
  /// id with the request.
  /// </summary>
  public static void requestRewardedVideo(
    string adUnitId, List<MoPubMediationSetting> mediationSettings, string keywords, double latitude, double longitude, string customerId
  ) => MoPubManager.loadRewardedVideo(adUnitId);
  public static void showRewardedVideo(string adUnitId) => MoPubManager.showRewardedVideo(adUnitId);
}

// Not MoPub API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
// loaded lives on a hidden object, made on first use, that EngineHost.reset() destroys.
public sealed class MoPubFake : AdSdkFake {
  public static bool noFill;              // loads end in onAdFailedEvent / on…FailedEvent
  public static float loadDelay = .5f;    // seconds on the frame clock from a load to its event
  public static bool userSkips;           // rewarded videos are closed before the reward
  public static bool showFails;           // rewarded videos fail to play
  public static bool userClicks;          // interstitials are clicked while they show
  public static float bannerHeight = 50f; // what onAdLoadedEvent reports
  // The reward set up for the rewarded ad units.
  public static string rewardCurrency = "reward";
  public static float rewardAmount = 1;

  static MoPubFake s_Session;
  public static MoPubFake session { get {
    if (!s_Session) { var go = new GameObject("MoPub (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<MoPubFake>(); }
    return s_Session;
  } }

  // The interstitials and rewarded videos loaded and not yet shown expire now; the banners fail their next refresh.
  public static void expire() => MoPubManager.expire();

  public IReadOnlyCollection<string> pluginAdUnits => plugins;
  internal readonly HashSet<string> plugins = new(), banners = new();
  public bool rewardedVideoInitialized { get; internal set; }
  internal readonly HashSet<string> interstitials = new(), rewardedVideos = new();

}
