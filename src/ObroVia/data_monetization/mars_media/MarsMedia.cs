/*
 * Selects once by platform either an Android implementation that switches the MobKnowSdk Java
 * class on or off, or a variant that only logs. activate and deactivate share one path that sends
 * the state as a string.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.mars_media {
  public static class MarsMedia {
    public static readonly IMarsMedia instance =
      Application.platform == RuntimePlatform.Android
        ? MarsMediaAndroid.instance
        : MarsMediaNoOp.instance;
  }

  class MarsMediaNoOp : IMarsMedia {
    public static readonly IMarsMedia instance = new MarsMediaNoOp();

    MarsMediaNoOp() {}

    public void activate() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(MarsMediaNoOp)}#{nameof(activate)}");
    }

    public void deactivate() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(MarsMediaNoOp)}#{nameof(deactivate)}");
    }
  }

  class MarsMediaAndroid : IMarsMedia {
    public static readonly IMarsMedia instance = new MarsMediaAndroid();

    MarsMediaAndroid() {}
    public void activate() => setActive(true);

    public void deactivate() => setActive(false);

    void setActive(bool active) {
      // The Java call and both log lines run inside the action given to runOnUI, and the class
      // handle is disposed when the action ends.
      AndroidActivity.runOnUI(() => {
        using (var klass = new AndroidJavaClass("com.mobknowsdk.sdk.MobKnowSdk")) {
          if (Log.d.isDebug()) {
            var activeString = active ? "Activating" : "Deactivating";
            Log.d.debug($"{activeString} {nameof(MarsMedia)}");
          }

          // setApp receives the text "true" or "false" rather than a bool.
          klass.CallStatic<bool>("setApp", AndroidActivity.current.java, active ? "true" : "false");

          if (Log.d.isDebug()) {
            var activeString = active ? "activated" : "deactivated";
            Log.d.debug($"{nameof(MarsMedia)} {activeString}.");
          }
        }
      });
    }
  }
}
