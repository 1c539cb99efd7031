/*
 * Picks an Android or a logging-only implementation once by platform. The Android init keeps the
 * consent choice and a debug-logging flag in shared preferences named InLocoMediaDataMonetization.
 * It calls the Java initSDK helper only when the consent value differs from the stored one.
 * InlocomediaDataMonetizationBakedData carries the app key.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.inlocomedia {
  public static class InlocoMediaDataMonetization {
    public static readonly InlocomediaDataMonetization instance =
      Application.platform == RuntimePlatform.Android
        ? InlocomediaDataMonetizationAndroid.instance
        : InlocomediaDataMonetizationNoOp.instance;
  }

  public class InlocomediaDataMonetizationAndroid : InlocomediaDataMonetization {
    public static readonly InlocomediaDataMonetization instance = new InlocomediaDataMonetizationAndroid();
    const string SP_KEY_HAS_CONSENT = "hasConsent";
    const string SP_KEY_LOG_ENABLED = "logEnabled";

    InlocomediaDataMonetizationAndroid() { }

    public void init(string appKey, bool agreedOnDataMonetization) {
      using (var sp = getSharedPreferences()) {
        // A missing key reads as false, so a first call with false writes no new consent and skips
        // initSDK.
        var currentState = sp.getBool(SP_KEY_HAS_CONSENT, false);
        using (
          var editor = sp
            .edit()
            .putBool(SP_KEY_LOG_ENABLED, Log.d.isDebug())
        ) {
          // Example: stored false and called with true, so true is written and initSDK runs; a
          // later call with true finds them equal and only rewrites the log flag.
          if (agreedOnDataMonetization != currentState) {
            editor.putBool(SP_KEY_HAS_CONSENT, agreedOnDataMonetization);
            initSDK(appKey, agreedOnDataMonetization, Log.d.isDebug());
          }
          // Commit runs on both branches, so the log flag put above is saved even when consent is
          // unchanged.
          editor.commit();
        }
      }
    }

    static void initSDK(string appKey, bool hasConsent, bool logEnabled) {
      using (var klass = new AndroidJavaClass("com.beltelor.inlocomedia_data_monetization.InlocomediaDataMonetizationApplicationExtension"))
        klass.CallStatic("initSDK", AndroidActivity.activity.java, appKey, hasConsent, logEnabled);
    }

    static SharedPreferences getSharedPreferences() => AndroidActivity.activity.getSharedPreferences("InLocoMediaDataMonetization");
  }

  public class InlocomediaDataMonetizationBakedData {
    public readonly string appKey;
    public InlocomediaDataMonetizationBakedData(string appKey) => this.appKey = appKey;
  }

  public class InlocomediaDataMonetizationNoOp : InlocomediaDataMonetization {
    public static readonly InlocomediaDataMonetization instance = new InlocomediaDataMonetizationNoOp();

    InlocomediaDataMonetizationNoOp() { }

    public void init(string appKey, bool agreedOnDataMonetization) {
      if (Log.d.isDebug())
        Log.d.debug($"{nameof(InlocomediaDataMonetization)}#{nameof(init)}(" +
                       $"{nameof(appKey)}: {appKey}, " +
                       $"{nameof(agreedOnDataMonetization)}: {agreedOnDataMonetization}" +
                       ")"
        );
    }
  }
}
