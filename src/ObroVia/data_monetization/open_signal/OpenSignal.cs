/*
 * Chooses once by platform an Android implementation that remembers the consent choice in shared
 * preferences named OpenSignal, or a variant that only logs. On Android the Java helper is told to
 * start or stop data collection only when the choice changes.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Log = com.beltelor.LORVARELLib.Logger.Log;

namespace com.beltelor.ObroVia.data_monetization.open_signal {
  public static class OpenSignal {
    public static readonly IOpenSignal instance =
      Application.platform == RuntimePlatform.Android
        ? OpenSignalAndroid.instance
        : OpenSignalNoOp.instance;
  }

  public class OpenSignalNoOp : IOpenSignal {
    public static readonly IOpenSignal instance = new OpenSignalNoOp();

    OpenSignalNoOp() { }
    
    public void init(bool agreedOnDataMonetization) {
      if (Log.d.isDebug())
        Log.d.debug($"{nameof(IOpenSignal)}#{nameof(init)}({nameof(agreedOnDataMonetization)}: {agreedOnDataMonetization})");
    }
  }
  
  public class OpenSignalAndroid : IOpenSignal {
    public static readonly IOpenSignal instance = new OpenSignalAndroid();
    const string SP_KEY_HAS_CONSENT = "hasConsent";
    
    OpenSignalAndroid() { }
    
    public void init(bool agreedOnDataMonetization) {
      using (var sp = getSharedPreferences()) {
        // An absent key reads as false; e.g. stored false and agreement true writes true and calls
        // startDataCollection, while a repeat call with the same value leaves the SDK untouched.
        var currentState = sp.getBool(SP_KEY_HAS_CONSENT, false);
        using (var editor = sp.edit()) {
          if (agreedOnDataMonetization != currentState) {
            editor.putBool(SP_KEY_HAS_CONSENT, agreedOnDataMonetization);
            using (var klass = new AndroidJavaClass("com.beltelor.open_signal.OpenSignalApplicationExtension"))
              klass.CallStatic(
                agreedOnDataMonetization
                  ? "startDataCollection"
                  : "stopDataCollection",
                AndroidActivity.activity.java
              );
          }
          // Commit is called whether or not anything was put.
          editor.commit();
        }
      }
    }

    static SharedPreferences getSharedPreferences() => AndroidActivity.activity.getSharedPreferences("OpenSignal");
  }
}
