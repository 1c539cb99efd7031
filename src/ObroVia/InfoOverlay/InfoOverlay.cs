/*
 * Chooses an info overlay implementation by platform when the InfoOverlay type is first
 * initialized. On Android it uses a Java-backed overlay. Elsewhere it uses a no-op that only
 * writes debug log lines. The Android version initializes its binding with the current activity in
 * its constructor. After that, showInfo and hideInfo forward straight to the Java object, which
 * comes from a static getInstance call on the Java extension class.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Droid = com.beltelor.LORVARELLib.Android.Droid;

namespace com.beltelor.ObroVia.InfoOverlay {
  public class InfoOverlay {
    public static IInfoOverlay instance;
    /// <summary>
    /// A static constructor runs once, before instance is first read, so the platform choice is
    /// fixed for the whole process.
    /// </summary>
    static InfoOverlay() {
      instance = UnityEngine.Application.platform != RuntimePlatform.Android
        ? (IInfoOverlay) new InfoOverlayNoOp()
        : new InfoOverlayAndroid();
    }
  }

  public class InfoOverlayNoOp : IInfoOverlay {
    public void showInfo(string text) {
      // The isDebug guard skips building the interpolated string when debug logging is off.
      if (Log.d.isDebug()) Log.d.debug($"{nameof(InfoOverlayNoOp)}#{nameof(showInfo)}({text})");
    }

    public void hideInfo() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(InfoOverlayNoOp)}#{nameof(hideInfo)}()");
    }
  }

  public class InfoOverlayAndroid : IInfoOverlay {
    readonly InfoOverlayBinding binding = InfoOverlayBinding.instance;
    public InfoOverlayAndroid() {
      // Runs before any showInfo or hideInfo call can reach the binding, since those calls need an
      // instance of this class.
      binding.init(AndroidActivity.current);
    }

    public void showInfo(string text) => binding.showInfo(text);
    public void hideInfo() => binding.hideInfo();

    class InfoOverlayBinding : Binding {
      static readonly AndroidJavaClass klass = new AndroidJavaClass(
        "com.beltelor.info_overlay.InfoOverlayExtension"
      );

      /// <summary>
      /// Created once per process by calling the Java class's static getInstance.
      /// </summary>
      public static readonly InfoOverlayBinding instance = new InfoOverlayBinding(
        Droid.csjo(klass, "getInstance")
      );

      InfoOverlayBinding(AndroidJavaObject java) : base(java) { }

      public void init(Activity unityActivity) =>
        java.Call("init", unityActivity.java);

      public void showInfo(string text) => java.Call("showInfo", text);

      public void hideInfo() => java.Call("hideInfo");
    }
  }
}
