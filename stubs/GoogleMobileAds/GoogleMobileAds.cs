// Stand-in for the Google Mobile Ads Unity plugin, v3 API (GoogleMobileAds.Api, with the maker's additions): banners, interstitials and rewarded videos, on the engine's frame clock.
using System;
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
    /// <summary>
    /// These sizes carry no width or height, unlike the plugin's (Banner is 320×50).
    /// </summary>
    public static readonly AdSize Banner = new(), MediumRectangle = new(), IABBanner = new(), Leaderboard = new(), SmartBanner = new();
    AdSize() {}
  }

  public class AdRequest {
    public class Builder {
      /// <summary>
      /// The device id is ignored here; the plugin adds it to the request's test devices.
      /// </summary>
      public Builder AddTestDevice(string deviceId) => this;
      [Obsolete("Use RequestConfiguration")]
      public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;
      public AdRequest Build() => new();
    }
  }

  public class AdFailedToLoadEventArgs : EventArgs {
    public string Message { get; set; }
  }

  public class Reward : EventArgs {
    public string Type { get; set; }
  }

  #pragma warning disable 67 // events the fake has no cause to raise (banner and rewarded clicks)
  public class BannerView {
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    bool destroyed;

    public static void LORVARELChanges() {} // the maker's hook into the plugin: nothing to add to a fake

    /// <summary>
    /// Ad unit, size and position are ignored here; the plugin creates its banner with them.
    /// </summary>
    public BannerView(string adUnitId, AdSize adSize, AdPosition position) {}

    public void LoadAd(AdRequest request) =>
      AdMobFake.load(() => destroyed,
        () => OnAdLoaded?.Invoke(this, EventArgs.Empty),
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
    /// <summary>
    /// Empty here; the plugin shows or hides the banner view.
    /// </summary>
    public void Show() {}
    public void Hide() {}
    public void Destroy() => destroyed = true;
  }

  public class InterstitialAd {
    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    bool destroyed, loaded;

    public static void LORVARELChanges() {} // the maker's hook into the plugin: nothing to add to a fake

    public InterstitialAd(string adUnitId) => AdMobFake.session.interstitials++;

    public void LoadAd(AdRequest request) =>
      AdMobFake.load(() => destroyed,
        () => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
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
    public void Destroy() { destroyed = true; loaded = false; AdMobFake.session.interstitials--; }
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

    public void LoadAd(AdRequest request, string adUnitId) =>
      AdMobFake.load(() => false,
        () => { s.rewardedLoaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); },
        message => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message }));
    public bool IsLoaded() => s.rewardedLoaded;
    public void Show() {
      if (!s.rewardedLoaded) return;
      s.rewardedLoaded = false;
      var reward = AdMobFake.userSkips ? null : new Reward { Type = AdMobFake.rewardType };
      s.run(0,
        () => OnAdOpening?.Invoke(this, EventArgs.Empty),
        reward == null ? null : () => OnAdRewarded?.Invoke(this, reward),
        () => OnAdClosed?.Invoke(this, EventArgs.Empty)
      );
    }
  }
  #pragma warning restore 67

  // Not plugin API: the host's side of the stand-in. The settings stay until changed; the rewarded video's state and the
  // interstitials' count live on a hidden object, made on first use, that EngineHost.reset() destroys (and with it every
  // load in progress).
  public sealed class AdMobFake : AdSdkFake {
    public static bool noFill;            // loads end in OnAdFailedToLoad ("No fill")
    public static float loadDelay = .5f;  // seconds on the frame clock from a load to its event
    public static bool userSkips;         // rewarded videos are closed before OnAdRewarded
    public static bool userClicks;        // interstitials are clicked while they show (OnAdLeavingApplication)
    // The reward set up for the rewarded ad unit.
    public static string rewardType = "reward";

    static AdMobFake s_Session;
    public static AdMobFake session { get {
      if (!s_Session) { var go = new GameObject("GoogleMobileAds (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<AdMobFake>(); }
      return s_Session;
    } }

    public bool rewardedLoaded { get; internal set; }
    // The interstitial ads made and not destroyed.
    public int interstitials { get; internal set; }

    internal static void load(Func<bool> destroyed, Action loaded, Action<string> failed) =>
      session.run(loadDelay, () => {
        if (destroyed()) return;
        if (noFill) failed("No fill"); else loaded();
      });

  }
}
