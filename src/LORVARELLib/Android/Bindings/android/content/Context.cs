/*
 * Exposes a Context's package name, package manager, system services and shared preferences. Each
 * property read asks Java again and returns a fresh binding that the caller owns and may dispose.
 */
using com.beltelor.LORVARELLib.Android.Bindings.android.content.pm;
using com.beltelor.LORVARELLib.Android.Bindings.android.location;
using com.beltelor.LORVARELLib.Android.Bindings.android.telephony;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  // android.content.Context
  public class Context : Binding {
    public const int MODE_PRIVATE = 0;

    public Context(AndroidJavaObject java) : base(java) {}

    public string packageName => java.Call<string>("getPackageName");
    public PackageManager packageManager => new PackageManager(java.cjo("getPackageManager"));
    /// <summary>
    /// "phone" and "location" are the Context service names for these two managers.
    /// </summary>
    public TelephonyManager telephonyManager => new TelephonyManager(java.cjo("getSystemService", "phone"));
    public LocationManager locationManager => new LocationManager(java.cjo("getSystemService", "location"));

    /// <summary>
    /// Defaults to MODE_PRIVATE, which keeps the file to this app.
    /// </summary>
    public SharedPreferences getSharedPreferences(string name, int mode = MODE_PRIVATE) =>
      new SharedPreferences(java.cjo("getSharedPreferences", name, mode));
  }
}
