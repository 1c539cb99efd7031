/*
 * Gives static access to Unity's current Android activity, its application context and facts read
 * from them. The activity and context bindings are fetched on first use and cached in the two
 * fields, and later reads reuse them. Every other property queries Java anew on each read.
 */
using System;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  public static partial class AndroidActivity {
    /// <summary>
    /// The size bits of Configuration.screenLayout, and Android's value for a large screen; xlarge
    /// is higher, so &gt;= also takes it.
    /// </summary>
    const int SCREENLAYOUT_SIZE_MASK = 0x0f, SCREENLAYOUT_SIZE_LARGE = 3;
    static Activity _current;
    static Context _appContext;

    // Unity's activity.
    public static Activity current => _current ?? (_current = new Activity(
      new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity")
    ));
    public static Activity activity => current;
    public static Context appContext =>
      _appContext ?? (_appContext = new Context(current.java.cjo("getApplicationContext")));

    // Runs the action on Android's UI thread.
    public static void runOnUI(Action action) => current.java.Call("runOnUiThread", new AndroidJavaRunnable(action));

    public static string versionName => current.packageManager.getPackageInfo(current.packageName, 0).versionName;

    // Android's large and xlarge screen sizes.
    public static bool isTablet =>
      (current.java.cjo("getResources").cjo("getConfiguration").Get<int>("screenLayout") & SCREENLAYOUT_SIZE_MASK)
      >= SCREENLAYOUT_SIZE_LARGE;

    // Stored in the app's shared preferences by the maker's install-referrer receiver.
    public static Option<string> installReferrer { get {
      // A missing key yields null, so missing and empty values both become None.
      var referrer = current.getSharedPreferences("LORVAREL").getString("referrer", null);
      return string.IsNullOrEmpty(referrer) ? Option<string>.None : referrer.some();
    } }
  }
}
