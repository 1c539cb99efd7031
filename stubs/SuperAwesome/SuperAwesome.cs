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

    // Not SDK API: what the banner was told and holds.
    public SABannerPosition position { get; set; } = SABannerPosition.BOTTOM;
    public (int width, int height) size { get; private set; } = (320, 50);
    public bool gray { get; private set; } = true;
    public bool parentalGate { get; private set; }
    public bool testMode { get; private set; }
    public int? placementId { get; private set; }
    public bool loaded { get; private set; }
    public bool playing { get; private set; }

    public static SABannerAd createInstance() {
      var go = new GameObject("SABannerAd_" + ++s_Count);
      DontDestroyOnLoad(go);
      return go.AddComponent<SABannerAd>();
    }

    public void enableParentalGate() => parentalGate = true;
    public void disableParentalGate() => parentalGate = false;
    public void setSize_300_50() => size = (300, 50);
    public void setSize_320_50() => size = (320, 50);
    public void setSize_728_90() => size = (728, 90);
    public void setSize_300_250() => size = (300, 250);
    public void setColorGray() => gray = true;
    public void setColorTransparent() => gray = false;
    public void enableTestMode() => testMode = true;
    public void disableTestMode() => testMode = false;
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
    // Not SDK API: what the format was told and holds.
    public static Self session { get {
      if (!s_Instance) { var go = new GameObject(typeof(Self).Name); DontDestroyOnLoad(go); s_Instance = go.AddComponent<Self>(); }
      return s_Instance;
    } }
    public bool testMode { get; private set; }
    public bool parentalGate { get; protected set; }
    internal readonly HashSet<int> loaded = new();

    public static void setCallback(Action<int, SAEvent> value) => s_Callback = value ?? ((_, _) => {});
    public static void enableTestMode() => session.testMode = true;
    public static void disableTestMode() => session.testMode = false;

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
    public static void enableParentalGate() => session.parentalGate = true;
    public static void disableParentalGate() => session.parentalGate = false;
  }

  public class SAVideoAd : SAFullscreenAd<SAVideoAd> {
    public static void setIsParentalGateEnabled(bool value) => session.parentalGate = value;
  }

  public class SAAppWall : SAFullscreenAd<SAAppWall> {
    // Not SDK API: set by enableBackButton.
    public bool backButton { get; private set; }
    public static void enableParentalGate() => session.parentalGate = true;
    public static void disableParentalGate() => session.parentalGate = false;
    public static void enableBackButton() => session.backButton = true;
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
