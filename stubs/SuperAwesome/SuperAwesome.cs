// Stand-in for the SuperAwesome Unity SDK (tv.superawesome.sdk.publisher): banners, interstitials, videos and the app wall, on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace tv.superawesome.sdk.publisher {
  public enum SAEvent { adLoaded, adEmpty, adFailedToLoad, adShown, adFailedToShow, adClicked, adEnded, adClosed }
  public enum SABannerPosition { TOP, BOTTOM }

  public class SABannerAd : MonoBehaviour {
    static int s_Count;
    Action<int, SAEvent> callback = (_, _) => {};

    public SABannerPosition position;
    // Not SDK API: what the banner holds.
    public int? placementId { get; private set; }
    public bool loaded { get; private set; }
    public bool playing { get; private set; }

    public static SABannerAd createInstance() {
      var go = new GameObject("SABannerAd_" + ++s_Count);
      DontDestroyOnLoad(go);
      return go.AddComponent<SABannerAd>();
    }

    public void enableParentalGate() {}
    public void disableParentalGate() {}
    public void setSize_300_50() {}
    public void setSize_320_50() {}
    public void setSize_728_90() {}
    public void setSize_300_250() {}
    public void setColorGray() {}
    public void setColorTransparent() {}
    public void enableTestMode() {}
    public void disableTestMode() {}
    public void setCallback(Action<int, SAEvent> value) => callback = value ?? ((_, _) => {});

    public void load(int placementId) {
      this.placementId = placementId;
      SuperAwesomeFake.run(this, SuperAwesomeFake.loadDelay, () => {
        loaded = !SuperAwesomeFake.noFill;
        callback(placementId, loaded ? SAEvent.adLoaded : SAEvent.adEmpty);
      });
    }
    public bool hasAdAvailable() => loaded;
    public void play() {
      var id = placementId ?? 0;
      if (!loaded) { SuperAwesomeFake.run(this, 0, () => callback(id, SAEvent.adFailedToShow)); return; }
      playing = true;
      SuperAwesomeFake.run(this, 0, () => callback(id, SAEvent.adShown));
    }
    public void close() {
      if (!playing) return;
      playing = loaded = false;
      SuperAwesomeFake.run(this, 0, () => callback(placementId ?? 0, SAEvent.adClosed));
    }
  }

  // The full-screen formats, each one object per app: its placements load and play by id.
  public abstract class SAFullscreenAd<Self> : MonoBehaviour where Self : SAFullscreenAd<Self> {
    static Action<int, SAEvent> s_Callback = (_, _) => {};
    static Self s_Instance;
    // Not SDK API: what the format holds.
    public static Self session { get {
      if (!s_Instance) { var go = new GameObject(typeof(Self).Name); DontDestroyOnLoad(go); s_Instance = go.AddComponent<Self>(); }
      return s_Instance;
    } }
    internal readonly HashSet<int> loaded = new();

    public static void setCallback(Action<int, SAEvent> value) => s_Callback = value ?? ((_, _) => {});
    public static void enableTestMode() {}
    public static void disableTestMode() {}

    public static void load(int placementId) => SuperAwesomeFake.run(session, SuperAwesomeFake.loadDelay, () => {
      if (SuperAwesomeFake.noFill) { s_Callback(placementId, SAEvent.adEmpty); return; }
      session.loaded.Add(placementId);
      s_Callback(placementId, SAEvent.adLoaded);
    });
    public static bool hasAdAvailable(int placementId) => session.loaded.Contains(placementId);
    // A video ends (adEnded) unless the user skips it.
    public static void play(int placementId) {
      if (!session.loaded.Remove(placementId)) {
        SuperAwesomeFake.run(session, 0, () => s_Callback(placementId, SAEvent.adFailedToShow));
        return;
      }
      var ends = typeof(Self) == typeof(SAVideoAd) && !SuperAwesomeFake.userSkips;
      SuperAwesomeFake.run(session, 0,
        () => s_Callback(placementId, SAEvent.adShown),
        SuperAwesomeFake.userClicks ? () => s_Callback(placementId, SAEvent.adClicked) : null,
        ends ? () => s_Callback(placementId, SAEvent.adEnded) : null,
        () => s_Callback(placementId, SAEvent.adClosed)
      );
    }
  }

  public class SAInterstitialAd : SAFullscreenAd<SAInterstitialAd> {
    public static void enableParentalGate() {}
    public static void disableParentalGate() {}
  }

  public class SAVideoAd : SAFullscreenAd<SAVideoAd> {
    public static void setIsParentalGateEnabled(bool value) {}
  }

  public class SAAppWall : SAFullscreenAd<SAAppWall> {
    public static void enableParentalGate() {}
    public static void disableParentalGate() {}
    public static void enableBackButton() {}
  }

  // Not SDK API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has loaded
  // lives on its objects (the banners and one hidden object per full-screen format), which EngineHost.reset() destroys.
  public static class SuperAwesomeFake {
    public static bool noFill;           // loads end in adEmpty
    public static float loadDelay = .5f; // seconds on the frame clock from a load to its event
    public static bool userSkips;        // videos are closed before adEnded
    public static bool userClicks;       // full-screen ads are clicked while they show

    internal static void run(MonoBehaviour owner, float delay, params Action[] steps) => owner.StartCoroutine(AdSdkFake.running(delay, steps));
  }
}
