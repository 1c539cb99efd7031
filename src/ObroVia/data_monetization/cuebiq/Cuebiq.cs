/*
 * Picks an implementation once, when Cuebiq is first used: an Android one that sends a protection
 * flag to the SDK's Java class, or one that only logs. The Android init also adds a
 * testIntegration button to the debug console.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.cuebiq {
  public static class Cuebiq {
    public interface ICuebiq {
      void init(bool enabled);
    }

    class CuebiqAndroid : ICuebiq {
      /// <summary>
      /// Each call queues work on the Android UI thread, which creates the Java class handle, runs
      /// the action and disposes the handle.
      /// </summary>
      static void withClass(Act<AndroidJavaClass> action) {
        AndroidActivity.runOnUI(() => {
          using(var klass = new AndroidJavaClass("com.cuebiq.cuebiqsdk.CuebiqSDK"))
            action(klass);
        });
      }

      public void init(bool enabled) {
        var ctx = AndroidActivity.current.java;
        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor("CuebiqSDK");
          r.register("testIntegration", () => withClass(klass => klass.CallStatic("testIntegration", ctx)));
        };
        // The flag sent is the inverse of enabled, so enabled=false marks the user as protected.
        var under13 = !enabled;
        withClass(
          klass => klass.CallStatic("setUserCOPAProtected", ctx, under13)
        );
        if (Log.d.isDebug()) Log.d.debug($"{nameof(CuebiqAndroid)}#{nameof(init)}({nameof(enabled)}={enabled})");
      }
    }

    class CuebiqNoOp : ICuebiq {
      public void init(bool enabled) {
        if (Log.d.isDebug()) Log.d.debug($"{nameof(CuebiqNoOp)}#{nameof(init)}({nameof(enabled)}={enabled})");
      }
    }

    public static readonly ICuebiq instance;

    static Cuebiq() {
      instance =
        Application.platform != RuntimePlatform.Android
          ? (ICuebiq) new CuebiqNoOp()
          : new CuebiqAndroid();
    }
  }
}
