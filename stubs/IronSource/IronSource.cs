// Stand-in for the ironSource (formerly Supersonic) Unity SDK (global IronSource, IronSourceEvents): interstitials, rewarded videos and the offerwall, on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourcePlacement {
  readonly string placementName, rewardName;
  readonly int rewardAmount;
  public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) {
    this.placementName = placementName; this.rewardName = rewardName; this.rewardAmount = rewardAmount;
  }
  public override string ToString() => $"{placementName} : {rewardName} : {rewardAmount}";
}

public class IronSourceError {
  readonly int code;
  readonly string description;
  public IronSourceError(int errorCode, string errorDescription) { code = errorCode; description = errorDescription; }
  public override string ToString() => $"{code} : {description}";
}

#pragma warning disable 67 // events the fake has no cause to raise
public class IronSourceEvents : MonoBehaviour {
  public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent;
  public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
  public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
  public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

  public static event Action onInterstitialAdReadyEvent, onInterstitialAdShowSucceededEvent, onInterstitialAdClickedEvent;
  public static event Action onInterstitialAdClosedEvent, onInterstitialAdOpenedEvent, onInterstitialAdRewardedEvent;
  public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent, onInterstitialAdShowFailedEvent;

  public static event Action onOfferwallOpenedEvent, onOfferwallClosedEvent;
  public static event Action<bool> onOfferwallAvailableEvent;
  public static event Action<IronSourceError> onOfferwallShowFailedEvent, onGetOfferwallCreditsFailedEvent;
  public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;

  static IronSourceFake s => IronSourceFake.session;
  static IronSourceError error => s.appKey == null ? new IronSourceError(1, "not initialized") : new IronSourceError(2, "no ad");

  // init: the rewarded video and the offerwall load by themselves; again after each show.
  internal static void loadRewardedVideo() => s.run(IronSourceFake.loadDelay, () => {
    s.rewardedVideo = IronSourceFake.fill;
    onRewardedVideoAvailabilityChangedEvent?.Invoke(s.rewardedVideo);
  });
  internal static void loadOfferwall() => s.run(IronSourceFake.loadDelay, () => {
    s.offerwall = IronSourceFake.fill;
    onOfferwallAvailableEvent?.Invoke(s.offerwall);
  });

  internal static void loadInterstitial() => s.run(IronSourceFake.loadDelay, () => {
    s.interstitial = IronSourceFake.fill;
    if (s.interstitial) onInterstitialAdReadyEvent?.Invoke(); else onInterstitialAdLoadFailedEvent?.Invoke(error);
  });
  internal static void showInterstitial() {
    if (!s.interstitial) { s.run(0, () => onInterstitialAdShowFailedEvent?.Invoke(error)); return; }
    s.interstitial = false;
    s.run(0,
      () => onInterstitialAdOpenedEvent?.Invoke(), () => onInterstitialAdShowSucceededEvent?.Invoke(),
      IronSourceFake.userClicks ? () => onInterstitialAdClickedEvent?.Invoke() : null, () => onInterstitialAdClosedEvent?.Invoke()
    );
  }

  // The loaded rewarded video goes unavailable, and loads again.
  internal static void expireRewardedVideo() {
    if (!s.rewardedVideo) return;
    s.rewardedVideo = false;
    onRewardedVideoAvailabilityChangedEvent?.Invoke(false);
    loadRewardedVideo();
  }

  internal static void showRewardedVideo(string placementName) {
    if (!s.rewardedVideo) { s.run(0, () => onRewardedVideoAdShowFailedEvent?.Invoke(error)); return; }
    s.rewardedVideo = false;
    var placement = IronSourceFake.userSkips ? null : new IronSourcePlacement(placementName, IronSourceFake.rewardName, IronSourceFake.rewardAmount);
    s.run(0,
      () => onRewardedVideoAdOpenedEvent?.Invoke(),
      () => onRewardedVideoAvailabilityChangedEvent?.Invoke(false),
      () => onRewardedVideoAdStartedEvent?.Invoke(),
      placement == null ? null : () => onRewardedVideoAdEndedEvent?.Invoke(),
      placement == null ? null : () => onRewardedVideoAdRewardedEvent?.Invoke(placement),
      () => onRewardedVideoAdClosedEvent?.Invoke(),
      loadRewardedVideo
    );
  }

  internal static void showOfferwall() {
    if (!s.offerwall) { s.run(0, () => onOfferwallShowFailedEvent?.Invoke(error)); return; }
    s.offerwall = false;
    s.run(0, () => onOfferwallOpenedEvent?.Invoke(), () => onOfferwallClosedEvent?.Invoke(), loadOfferwall);
  }
}
#pragma warning restore 67

public class IronSource {
  public static IronSource Agent { get; } = new();
  IronSource() {}

  static IronSourceFake s => IronSourceFake.session;

  public void init(string appKey) {
    s.appKey = appKey;
    IronSourceEvents.loadRewardedVideo();
    IronSourceEvents.loadOfferwall();
  }
  public void onApplicationPause(bool isPaused) {}
  public void validateIntegration() {}
  public void setAdaptersDebug(bool enabled) {}

  public void loadInterstitial() => IronSourceEvents.loadInterstitial();
  public bool isInterstitialReady() => s.interstitial;
  public void showInterstitial() => IronSourceEvents.showInterstitial();

  public bool isRewardedVideoAvailable() => s.rewardedVideo;
  public void showRewardedVideo() => IronSourceEvents.showRewardedVideo("DefaultRewardedVideo");
  public void showRewardedVideo(string placementName) => IronSourceEvents.showRewardedVideo(placementName);
  // No placement has a cap set up.
  public bool isRewardedVideoPlacementCapped(string placementName) => false;

  public bool isOfferwallAvailable() => s.offerwall;
  public void showOfferwall() => IronSourceEvents.showOfferwall();
}

// Not ironSource API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
// loaded lives on a hidden object, made on first use, that EngineHost.reset() destroys.
public sealed class IronSourceFake : AdSdkFake {
  public static bool noFill;           // loads end unavailable (onInterstitialAdLoadFailedEvent, availability false)
  public static float loadDelay = .5f; // seconds on the frame clock from a load to its event
  public static bool userSkips;        // rewarded videos are closed before their end: no onRewardedVideoAdRewardedEvent
  public static bool userClicks;       // interstitials are clicked while they show
  // The reward set up for the rewarded video placements.
  public static string rewardName = "reward";
  public static int rewardAmount = 1;

  static IronSourceFake s_Session;
  public static IronSourceFake session { get {
    if (!s_Session) { var go = new GameObject("IronSource (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<IronSourceFake>(); }
    return s_Session;
  } }

  // The rewarded video loaded and not yet shown expires now.
  public static void expire() => IronSourceEvents.expireRewardedVideo();

  public string appKey { get; internal set; }
  public bool interstitial { get; internal set; }
  public bool rewardedVideo { get; internal set; }
  public bool offerwall { get; internal set; }

  internal static bool fill => session.appKey != null && !noFill;

}
