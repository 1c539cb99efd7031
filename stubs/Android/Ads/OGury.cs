// Stand-in for the maker's Ogury (Presage) bridge (com.beltelor.ogury.OGuryBridge) and the ad handler it makes.
using UnityEngine;
using Android.Ads;

namespace Android.com.beltelor.ogury {
  public static class OGuryBridge {
    // The last handler made; canShow() tells of its ad. Read from the adapter's expiry thread too.
    static volatile AdHandler s_Handler;

    public static void init() => Fakes.record(nameof(init));
    public static void sendEulaAccepted() => Fakes.record(nameof(sendEulaAccepted));
    public static AdHandler createAdHandler(AndroidJavaProxy listener) => s_Handler = new AdHandler(listener);
    public static void load(AdHandler handler) => handler.load();
    public static bool canShow() => s_Handler?.hasAd ?? false;
    public static void show(AdHandler handler) => handler.show();
    internal static void reset() => s_Handler = null;

    public class AdHandler : Ad {
      internal AdHandler(AndroidJavaProxy listener) : base(listener, listener) {}
      internal void load() => startLoad();
      internal void show() => startShow();
      protected override void loaded(bool filled) {
        if (filled) { call("onAdAvailable"); call("onAdLoaded"); } else call("onAdNotAvailable");
      }
      protected override void played(bool hadAd) { if (hadAd) { call("onAdDisplayed"); call("onAdClosed"); } }
    }
  }
}
