// Stand-in for the AdColony Unity SDK (namespace AdColony): configured zones whose interstitial ads are requested and shown on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony {
  public class AppOptions {
    public bool DisableLogging { get; set; }
  }

  public class InterstitialAd {
    public string Id { get; }
    public string ZoneId { get; }
    public bool Expired { get; internal set; }
    internal bool shown;
    internal InterstitialAd(string id, string zoneId) { Id = id; ZoneId = zoneId; }
  }

  #pragma warning disable 67 // events the fake has no cause to raise (custom messages)
  public class Ads : MonoBehaviour {
    public static event Action<InterstitialAd> OnRequestInterstitial, OnOpened, OnClosed, OnExpiring;
    public static event Action<string> OnRequestInterstitialFailedWithZone;
    public static event Action<string, bool, string, int> OnRewardGranted;
    public static event Action<string, string> OnCustomMessageReceived;

    static AdColonyFake s => AdColonyFake.session;

    public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds) {
      // appOptions is ignored here, so DisableLogging has no effect; the AdColony SDK applies
      // these options when it is configured.
      s.appId = appId;
      s.zoneIds = zoneIds;
    }

    public static void RequestInterstitialAd(string zoneId) =>
      s.run(AdColonyFake.loadDelay, () => {
        if (AdColonyFake.noFill || s.zoneIds == null || Array.IndexOf(s.zoneIds, zoneId) < 0) OnRequestInterstitialFailedWithZone?.Invoke(zoneId);
        else OnRequestInterstitial?.Invoke(s.add(new InterstitialAd((++s.requests).ToString(), zoneId)));
      });

    internal static void expire() {
      foreach (var ad in s.ads.FindAll(a => !a.shown && !a.Expired)) { ad.Expired = true; OnExpiring?.Invoke(ad); }
    }

    // An ad shows once; a rewarded zone grants its reward, or reports it withheld when the user skips.
    public static void ShowAd(InterstitialAd ad) {
      if (ad.shown || ad.Expired) return;
      ad.shown = true;
      var rewarded = !AdColonyFake.interstitialZones.Contains(ad.ZoneId);
      var skips = AdColonyFake.userSkips;
      s.run(0,
        () => OnOpened?.Invoke(ad),
        rewarded ? () => OnRewardGranted?.Invoke(ad.ZoneId, !skips, AdColonyFake.rewardName, AdColonyFake.rewardAmount) : null,
        () => OnClosed?.Invoke(ad)
      );
    }
  }
  #pragma warning restore 67

  // Not AdColony API: the host's side of the stand-in. The settings stay until changed; what the SDK was told lives on
  // a hidden object, made on first use, that EngineHost.reset() destroys.
  public sealed class AdColonyFake : AdSdkFake {
    public static bool noFill;           // requests end in OnRequestInterstitialFailedWithZone
    public static float loadDelay = .5f; // seconds on the frame clock from a request to its event
    public static bool userSkips;        // rewarded ads are closed before their end: OnRewardGranted reports no success
    // The zones set up as plain interstitials on AdColony's dashboard; the others are rewarded, with this reward.
    public static readonly HashSet<string> interstitialZones = new();
    public static string rewardName = "reward";
    public static int rewardAmount = 1;

    static AdColonyFake s_Session;
    public static AdColonyFake session { get {
      if (!s_Session) { var go = new GameObject("AdColony (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<AdColonyFake>(); }
      return s_Session;
    } }

    public string appId { get; internal set; }
    // Null until configured; ads are only had for these zones.
    public string[] zoneIds { get; internal set; }
    internal int requests;
    internal readonly List<InterstitialAd> ads = new();
    internal InterstitialAd add(InterstitialAd ad) { ads.Add(ad); return ad; }

    // The ads given and not yet shown expire now (OnExpiring).
    public static void expire() => Ads.expire();

  }
}
