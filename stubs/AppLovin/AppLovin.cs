// Stand-in for the AppLovin Unity plugin (global AppLovin): interstitials and incentivized ads, whose events reach the listener object by SendMessage on the engine's frame clock.
using System;
using System.Linq;
using UnityEngine;

public class AppLovin {
  static AppLovin s_Default;
  public static AppLovin getDefaultPlugin() => s_Default ??= new AppLovin();

  static AppLovinFake s => AppLovinFake.session;

  /// <summary>
  /// Ignored here; the plugin turns test ads on or off.
  /// </summary>
  public static void SetTestAdsEnabled(string enabled) {}

  public void setAdListener(string gameObject) => s.listener = gameObject;
  public void setSdkKey(string sdkKey) => s.sdkKey = sdkKey;
  public void initializeSdk() => s.initialized = true;

  public void preloadInterstitial() =>
    s.run(AppLovinFake.loadDelay, () => send((s.interstitial = fill) ? "LOADEDINTER" : "LOADINTERFAILED"));
  public bool hasPreloadedInterstitial() => s.interstitial;
  public void showInterstitial() {
    if (!s.interstitial) return;
    s.interstitial = false;
    s.run(0, () => send("DISPLAYEDINTER"), AppLovinFake.userClicks ? () => send("CLICKED") : null, () => send("HIDDENINTER"));
  }

  public void loadIncentInterstitial() =>
    s.run(AppLovinFake.loadDelay, () => send((s.incentivized = fill) ? "LOADEDREWARDED" : "LOADREWARDEDFAILED"));
  public bool isIncentInterstitialReady() => s.incentivized;
  public void showIncentInterstitial() {
    if (!s.incentivized) return;
    s.incentivized = false;
    var skips = AppLovinFake.userSkips;
    s.run(0,
      () => send("DISPLAYEDREWARDED"), () => send("VIDEOBEGAN"), () => send("VIDEOSTOPPED"),
      () => send(skips ? "USERCLOSEDEARLY" : "REWARDAPPROVED"),
      () => send("HIDDENREWARDED")
    );
  }

  static bool fill => s.initialized && s.sdkKey != null && !AppLovinFake.noFill;

  // As the plugin's UnitySendMessage: to the first active object of the listener's name.
  static void send(string evt) {
    var go = UnityEngine.Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.activeInHierarchy && g.name == s.listener);
    if (go) go.SendMessage("onAppLovinEventReceived", evt, SendMessageOptions.DontRequireReceiver);
  }
}

// Not AppLovin API: the host's side of the stand-in. The settings stay until changed; what the plugin was told and has
// loaded lives on a hidden object, made on first use, that EngineHost.reset() destroys.
public sealed class AppLovinFake : AdSdkFake {
  public static bool noFill;           // loads end in LOADINTERFAILED / LOADREWARDEDFAILED
  public static float loadDelay = .5f; // seconds on the frame clock from a load to its event
  public static bool userSkips;        // incentivized ads are closed early: USERCLOSEDEARLY instead of REWARDAPPROVED
  public static bool userClicks;       // interstitials are clicked while they show

  static AppLovinFake s_Session;
  public static AppLovinFake session { get {
    if (!s_Session) { var go = new GameObject("AppLovin (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<AppLovinFake>(); }
    return s_Session;
  } }

  public string listener { get; internal set; }
  public string sdkKey { get; internal set; }
  public bool initialized { get; internal set; }
  public bool interstitial { get; internal set; }
  public bool incentivized { get; internal set; }

}
