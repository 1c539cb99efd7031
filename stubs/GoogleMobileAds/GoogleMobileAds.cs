// Stand-in for the Google Mobile Ads Unity plugin, v3 API (GoogleMobileAds.Api, with the maker's additions): banners, interstitials and rewarded videos, on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Common {
  public class MobileAdsEventExecutor : MonoBehaviour {
    // Events are raised on the engine's frames already.
    public static void Initialize() {}
  }
}

namespace GoogleMobileAds.Api {
  public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

  public class AdSize {
    public static readonly AdSize
      Banner = new(320, 50), MediumRectangle = new(300, 250), IABBanner = new(468, 60), Leaderboard = new(728, 90),
      SmartBanner = new(0, 0);
    public int Width { get; }
    public int Height { get; }
    AdSize(int width, int height) { Width = width; Height = height; }
  }

  public class AdRequest {
    public List<string> TestDevices { get; } = new();
    public bool? TagForChildDirectedTreatment { get; private set; }

    public class Builder {
      readonly AdRequest request = new();
      public Builder AddTestDevice(string deviceId) { request.TestDevices.Add(deviceId); return this; }
      [Obsolete("Use RequestConfiguration")]
      public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) {
        request.TagForChildDirectedTreatment = tagForChildDirectedTreatment;
        return this;
      }
      public AdRequest Build() => request;
    }
  }

  public class AdFailedToLoadEventArgs : EventArgs {
    public string Message { get; set; }
  }

  public class Reward : EventArgs {
    public string Type { get; set; }
    public double Amount { get; set; }
  }

  #pragma warning disable 67 // events the fake has no cause to raise (banner and rewarded clicks)
  public class BannerView {
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    // Not plugin API: what the banner holds.
    public readonly string adUnitId;
    public readonly AdSize adSize;
    public readonly AdPosition position;
    public AdRequest request { get; private set; }
    public bool loaded { get; private set; }
    public bool visible { get; private set; } = true;
    public bool destroyed { get; private set; }

    public static void LORVARELChanges() {} // the maker's hook into the plugin: nothing to add to a fake

    public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
      this.adUnitId = adUnitId; this.adSize = adSize; this.position = position;
    }

    public void LoadAd(AdRequest request) {
      this.request = request;
      AdMobFake.load(() => destroyed,
        () => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
    }
    public void Show() => visible = true;
    public void Hide() => visible = false;
    public void Destroy() { destroyed = true; loaded = false; }
  }

  public class InterstitialAd {
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    // Not plugin API: what the ad holds.
    public readonly string adUnitId;
    public AdRequest request { get; private set; }
    public bool destroyed { get; private set; }
    bool loaded;

    public static void LORVARELChanges() {} // the maker's hook into the plugin: nothing to add to a fake

    public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

    public void LoadAd(AdRequest request) {
      this.request = request;
      AdMobFake.load(() => destroyed,
        () => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
    }
    public bool IsLoaded() => loaded;
    public void Show() {
      if (!loaded || destroyed) return;
      loaded = false;
      AdMobFake.session.run(0,
        () => OnAdOpening?.Invoke(this, EventArgs.Empty),
        AdMobFake.userClicks ? () => OnAdLeavingApplication?.Invoke(this, EventArgs.Empty) : null,
        () => OnAdClosed?.Invoke(this, EventArgs.Empty)
      );
    }
    public void Destroy() { destroyed = true; loaded = false; }
  }

  // One per app; what it has loaded is kept with the session.
  public class RewardBasedVideoAd {
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    public event EventHandler<Reward> OnAdRewarded;

    public static RewardBasedVideoAd Instance { get; } = new();
    RewardBasedVideoAd() {}

    public static void LORVARELChanges() {} // the maker's hook into the plugin: nothing to add to a fake

    static AdMobFake s => AdMobFake.session;

    public void LoadAd(AdRequest request, string adUnitId) {
      s.rewardedRequest = (request, adUnitId);
      AdMobFake.load(() => false,
        () => { s.rewardedLoaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
    }
    public bool IsLoaded() => s.rewardedLoaded;
    public void Show() {
      if (!s.rewardedLoaded) return;
      s.rewardedLoaded = false;
      var reward = AdMobFake.userSkips ? null : new Reward { Type = AdMobFake.rewardType, Amount = AdMobFake.rewardAmount };
      s.run(0,
        () => OnAdOpening?.Invoke(this, EventArgs.Empty),
        reward == null ? null : () => OnAdRewarded?.Invoke(this, reward),
        () => OnAdClosed?.Invoke(this, EventArgs.Empty)
      );
    }
  }
  #pragma warning restore 67

  // Not plugin API: the host's side of the stand-in. The settings stay until changed; the rewarded video's state lives
  // on a hidden object, made on first use, that EngineHost.reset() destroys (and with it every load in progress).
  public sealed class AdMobFake : AdSdkFake {
    public static bool noFill;            // loads end in OnAdFailedToLoad ("No fill")
    public static float loadDelay = .5f;  // seconds on the frame clock from a load to its event
    public static bool userSkips;         // rewarded videos are closed before OnAdRewarded
    public static bool userClicks;        // interstitials are clicked while they show (OnAdLeavingApplication)
    // The reward set up for the rewarded ad unit.
    public static string rewardType = "reward";
    public static double rewardAmount = 1;

    static AdMobFake s_Session;
    public static AdMobFake session { get {
      if (!s_Session) { var go = new GameObject("GoogleMobileAds (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<AdMobFake>(); }
      return s_Session;
    } }

    public (AdRequest request, string adUnitId)? rewardedRequest { get; internal set; }
    public bool rewardedLoaded { get; internal set; }

    internal static void load(Func<bool> destroyed, Action loaded, Action<string> failed) =>
      session.run(loadDelay, () => {
        if (destroyed()) return;
        if (noFill) failed("No fill"); else loaded();
      });

  }
}
