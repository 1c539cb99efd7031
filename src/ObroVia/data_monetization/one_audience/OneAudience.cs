/*
 * Forwards init and opt-out to the SDK's Java class on the Android UI thread. The shared instance
 * is the Android class on every platform, and each of its methods returns at once when not running
 * on Android, so other platforms never touch the Java class. A variant that only logs and a holder
 * for the app key complete the file.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

// ReSharper disable ArrangeTypeMemberModifiers
namespace com.beltelor.ObroVia.data_monetization.one_audience {
  public static class OneAudience {
    /// <summary>
    /// There is no platform check here; the guards inside OneAudienceAndroid's methods take that
    /// role.
    /// </summary>
    public static readonly IOneAudience instance = OneAudienceAndroid.instance;
  }

  /// <summary> No-op implementation of the OneAudience SDK. It does not track anything, but is here to conform to the same interface </summary>
  class OneAudienceNoOp : IOneAudience {
    public static readonly IOneAudience instance = new OneAudienceNoOp();

    OneAudienceNoOp() { }

    public void init(string appKey) {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(OneAudienceNoOp)}#{nameof(init)}");
    }

    public void optOut() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(OneAudienceNoOp)}#{nameof(optOut)}");
    }
  }

  class OneAudienceAndroid : IOneAudience {
    public static readonly IOneAudience instance = new OneAudienceAndroid();

    OneAudienceAndroid() {}

    /// <summary>
    /// Each call creates the Java class handle on the UI thread, runs the action, then disposes the
    /// handle.
    /// </summary>
    static void withClass(Act<AndroidJavaClass> action) {
      AndroidActivity.runOnUI(() => {
        using(var klass = new AndroidJavaClass("com.oneaudience.sdk.OneAudience")) 
          action(klass);
      });
    }

    public void optOut() {
      if (Application.platform != RuntimePlatform.Android) return;

      if (Log.d.isDebug()) Log.d.debug($"Opting out of {nameof(IOneAudience)}");
      withClass(
        klass => {
          klass.CallStatic("optOut");
          // The completion log runs after the static call returns, inside the UI-thread action.
          if (Log.d.isDebug()) Log.d.debug($"Opted out of {nameof(IOneAudience)}");
        }
      );
    }

    public void init(string appKey) {
      if (Application.platform != RuntimePlatform.Android) return;

      if (Log.d.isDebug()) Log.d.debug($"Activating {nameof(IOneAudience)}");
      withClass(
        klass => {
          klass.CallStatic("init", AndroidActivity.current.java, appKey);
          // Logged only after the static init call has returned on the UI thread.
          if (Log.d.isDebug()) Log.d.debug($"{nameof(IOneAudience)} activated.");
        }
      );
    }
  }

  public class OneAudienceBakedData {
    public readonly string appKey;

    public OneAudienceBakedData(string appKey) {
      this.appKey = appKey;
    }
  }
}
