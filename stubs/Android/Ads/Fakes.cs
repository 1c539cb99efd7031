// Stand-in helper for the ad SDK fakes in this folder (the maker's Java ad bridges and the SDKs behind them): not an SDK;
// the host's no-fill setting, the frame step that answers loads and shows, and what the SDKs were told.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Android.Ads {
  // Not Android API. A load or show is answered on the next engine frame, through the listener proxy, as the SDK's
  // Java side would call it; reset() forgets everything.
  public static class Fakes {
    // The ad objects the SDKs made since reset, in order.
    public static readonly List<Ad> ads = new();
    // The static calls on the SDKs' bridge classes since reset: method and arguments.
    public static readonly List<(string method, object[] args)> calls = new();
    static readonly object s_Lock = new();
    static List<Action> s_Due = new();

    public static void reset() {
      ads.Clear();
      calls.Clear();
      lock (s_Lock) s_Due = new();
      com.beltelor.ogury.OGuryBridge.reset();
    }

    internal static void record(string method, params object[] args) => calls.Add((method, args));
    internal static void nextFrame(Action action) { lock (s_Lock) s_Due.Add(action); }

    // Called by EngineHost.frame: answers what was asked before this frame. A callback that throws is logged, as Java would.
    internal static void frame() {
      List<Action> due;
      lock (s_Lock) (due, s_Due) = (s_Due, new());
      // Each callback runs here inside Fakes.frame, on whatever thread calls it; with Unity's
      // AndroidJavaProxy, a callback runs on the Java thread that makes the call, outside Unity's
      // main loop.
      foreach (var action in due) {
        try { action(); } catch (Exception e) { Debug.LogException(e); }
      }
    }
  }

  // Not Android API: the host's switches for every SDK in this folder, as the other ad SDK stand-ins have them.
  // They stay until changed.
  public static class JavaAdsFake {
    public static bool noFill;    // loads end in the SDK's "failed" or "no fill" callback
    public static bool userSkips; // rewarded ads are closed before their end: no reward callback
    public static bool showFails; // shows end as with no loaded ad: in the SDK's show-failure callback
  }

  // Not Android API: an ad object of an SDK fake. It records the arguments it was made with, keeps its listener and
  // holds at most one loaded ad, which a show uses up.
  public abstract class Ad {
    public readonly object[] args;
    public AndroidJavaProxy listener { get; protected set; }
    public int loads { get; private set; }
    public int shows { get; private set; }
    public bool destroyed { get; protected set; }
    // Read by the SDKs' ready checks, also from other threads.
    public bool hasAd => m_HasAd;
    volatile bool m_HasAd;

    protected Ad(AndroidJavaProxy listener, params object[] args) {
      this.listener = listener; this.args = args;
      Fakes.ads.Add(this);
    }

    // What the listener hears when a load ends, with or without an ad.
    protected abstract void loaded(bool filled);
    // What the listener hears when a show plays the loaded ad, or when there was none.
    protected abstract void played(bool hadAd);

    // What the listener hears when the loaded ad expires; SDKs that only answer ready checks tell nothing.
    protected virtual void expired() {}

    // Not SDK API: the host lets the loaded ad expire; the SDK tells it on the next frame.
    public void expire() {
      m_HasAd = false;
      Fakes.nextFrame(() => { if (!destroyed) expired(); });
    }

    protected void call(string callback, params object[] args) => listener?.Invoke(callback, args);

    protected void startLoad() {
      loads++;
      Fakes.nextFrame(() => {
        if (destroyed) return;
        m_HasAd = !JavaAdsFake.noFill;
        loaded(m_HasAd);
      });
    }

    protected void startShow() {
      shows++;
      var hadAd = m_HasAd && !JavaAdsFake.showFails;
      m_HasAd = false;
      Fakes.nextFrame(() => { if (!destroyed) played(hadAd); });
    }
  }

  // Not Android API: a banner with the Java methods that the library's StandardBanner calls.
  public abstract class StandardBanner : Ad {
    protected StandardBanner(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}

    public void load() => startLoad();
    public void setVisibility(bool visible) {}
    public void destroy() => destroyed = true;
    protected override void played(bool hadAd) {}
  }

  // Not Android API: an interstitial or rewarded ad with the Java methods that the library's StandardInterstitial calls.
  public abstract class StandardInterstitial : Ad {
    protected StandardInterstitial(AndroidJavaProxy listener, params object[] args) : base(listener, args) {}

    public void load() => startLoad();
    public bool isReady() => hasAd;
    public void show() => startShow();
  }
}
