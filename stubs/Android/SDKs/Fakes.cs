// Stand-in helper for the data-monetization, info-overlay and Sentry SDK fakes in this folder: not an SDK, clears their state.
namespace Android.SDKs {
  // Not Android API: what a host or test calls (EngineHost.reset does) to forget what the SDK fakes were told.
  public static class Fakes {
    public static void reset() {
      com.cuebiq.cuebiqsdk.CuebiqSDK.reset();
      io.huq.sourcekit.HISourceKit.reset();
      com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension.reset();
      com.mobknowsdk.sdk.MobKnowSdk.reset();
      com.oneaudience.sdk.OneAudience.reset();
      com.beltelor.open_signal.OpenSignalApplicationExtension.reset();
      com.beltelor.info_overlay.InfoOverlayExtension.reset();
      com.beltelor.sentry_android.SentryAndroidBridge.reset();
    }
  }
}
