using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  public static partial class AndroidActivity {
    const int MODE_PRIVATE = 0;
    static AndroidJavaObject _current, _appContext;

    public static AndroidJavaObject current => _current ??=
      new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
    public static AndroidJavaObject appContext => _appContext ??= current.Call<AndroidJavaObject>("getApplicationContext");

    // Stored in the app's shared preferences by the maker's install-referrer receiver.
    public static Option<string> installReferrer { get {
      var referrer = current.Call<AndroidJavaObject>("getSharedPreferences", "LORVAREL", MODE_PRIVATE)
        .Call<string>("getString", "referrer", null);
      return string.IsNullOrEmpty(referrer) ? Option<string>.None : referrer.some();
    } }
  }
}
