/*
 * Exposes an SDK facade chosen once by platform: on Android it drives the SDK's singleton Java
 * object, elsewhere a shared instance only logs. init starts recording with an API key and the
 * current Android application, and optOut stops it.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.location;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.huq_industries {
  public static class HuqIndustries {
    public static readonly IHuqIndustries instance =
      Application.platform == RuntimePlatform.Android
        ? (IHuqIndustries)new HuqIndustriesAndroid()
        : HuqIndustriesNoOp.instance;
  }

  /// <summary> Web implementation of the Huq SDK. It does not track anything, but is here to conform to the same interface </summary>
  class HuqIndustriesNoOp : IHuqIndustries {
    public static readonly IHuqIndustries instance = new HuqIndustriesNoOp();

    HuqIndustriesNoOp() { }

    public void init(string apiKey) {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(HuqIndustriesNoOp)}#{nameof(init)}");
    }

    public void optOut() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(HuqIndustriesNoOp)}#{nameof(optOut)}");
    }
  }

  class HuqIndustriesAndroid : IHuqIndustries {
    class HiSourceKit : Binding {
      /// <summary>
      /// The base binding receives the object obtained through the HISourceKit class and the name
      /// getInstance; both methods below use it through java.
      /// </summary>
      public HiSourceKit() : base(Droid.csjo(new AndroidJavaClass("io.huq.sourcekit.HISourceKit"), "getInstance")) { }

      /// <summary>
      /// Runs the call on the Android UI thread, passing the Java object behind the application
      /// binding.
      /// </summary>
      public void recordWithAPIKey(string apiKey, com.beltelor.LORVARELLib.Android.Bindings.android.app.Application application) =>
        AndroidActivity.runOnUI(()=> java.Call("recordWithAPIKey", apiKey, application.java));

      public void stopRecording() => AndroidActivity.runOnUI(() => java.Call("stopRecording"));
    }
    /// <summary>
    /// Created together with this object; HuqIndustries.instance constructs this class only on
    /// Android.
    /// </summary>
    readonly HiSourceKit sourceKit = new HiSourceKit();

    public HuqIndustriesAndroid() {}
    public void optOut() => sourceKit.stopRecording();

    public void init(string apiKey) => sourceKit.recordWithAPIKey(
      apiKey, AndroidActivity.current.application
    );
  }
}
