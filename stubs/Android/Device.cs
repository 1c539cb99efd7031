// Stand-in for the Android device's Java side: the host-facing Device helper, UnityPlayer, Activity, Application and Context.
using System.Collections.Generic;
using System.IO;
using Android.android.app;
using Android.android.content;
using Android.android.content.pm;
using Android.android.content.res;
using Android.android.location;
using Android.android.telephony;

namespace Android {
  // Not Android API: what the host sets up the device with and reads back what the app did. reset() restores a blank
  // device (no SIM, no location, no accounts, nothing declared or granted, the default external storage); shared
  // preferences stay in their files.
  public static class Device {
    public enum PermissionAnswer { Grant, Deny }

    public static readonly Activity activity = new();
    public static readonly Application application = new();
    static readonly Dictionary<string, SharedPreferences> s_Prefs = new();

    // TelephonyManager: ISO codes as Android gives them ("" when unknown), phone type a TelephonyManager.PHONE_TYPE_*.
    public static string simCountryIso, networkCountryIso;
    public static int phoneType;
    // LocationManager's last known location, for every provider; the Geocoder finds countryCode at its coordinates.
    public static (double latitude, double longitude, string countryCode)? lastKnownLocation;
    // The manifest's <uses-permission> names, what is granted, and what the user will answer when asked.
    public static List<string> declaredPermissions;
    public static HashSet<string> grantedPermissions;
    public static Dictionary<string, PermissionAnswer> permissionAnswers;
    public static bool isTablet;
    public static string versionName;
    public static string advertisingId;
    public static bool limitAdTrackingEnabled;
    // The dialog on screen, or null.
    public static AlertDialog shownDialog { get; internal set; }

    static Device() => reset();

    // Taps the shown dialog's positive button.
    public static void tapDialogButton() =>
      (shownDialog ?? throw new System.InvalidOperationException("No dialog is shown")).tapPositive();

    // <persistentDataPath>/shared_prefs/<name>.json, read when first asked for.
    public static SharedPreferences sharedPreferences(string name) {
      var path = Path.Combine(UnityEngine.Application.persistentDataPath, "shared_prefs", name + ".json");
      return s_Prefs.TryGetValue(path, out var p) ? p : s_Prefs[path] = new SharedPreferences(path);
    }

    public static void reset() {
      s_Prefs.Clear();
      com.unity3d.player.UnityPlayer.currentActivity = activity;
      com.unity3d.player.UnityPermissions.reset();
      simCountryIso = networkCountryIso = "";
      phoneType = TelephonyManager.PHONE_TYPE_NONE;
      lastKnownLocation = null;
      declaredPermissions = new();
      grantedPermissions = new();
      permissionAnswers = new();
      isTablet = false;
      versionName = "1.0";
      // A made-up id.
      advertisingId = "6f1c2e8a-4b7d-4e35-9a0c-d2b851f7e364";
      limitAdTrackingEnabled = false;
      shownDialog = null;
      android.accounts.AccountManager.accounts.Clear();
      android.os.Environment.reset();
    }

    // Runs a callback to the app on a thread of the Java side, as Android does, and waits for it.
    internal static void onJavaThread(System.Action callback) {
      var thread = new System.Threading.Thread(() => callback());
      thread.Start();
      thread.Join();
    }

    // Called by EngineHost.frame: answers the permission requests the user has an answer for.
    internal static void frame() => com.unity3d.player.UnityPermissions.deliver();
  }
}

namespace Android.com.unity3d.player {
  public class UnityPlayer {
    public static Activity currentActivity = Device.activity;
  }
}

namespace Android.android.content {
  public abstract class Context {
    public const string TELEPHONY_SERVICE = "phone", LOCATION_SERVICE = "location";

    public Context getApplicationContext() => Device.application;
    public string getPackageName() => UnityEngine.Application.identifier;
    public PackageManager getPackageManager() => new();
    public Resources getResources() => new();
    public SharedPreferences getSharedPreferences(string name, int mode) => Device.sharedPreferences(name);
    public object getSystemService(string name) => name switch {
      TELEPHONY_SERVICE => new TelephonyManager(), LOCATION_SERVICE => new LocationManager(), _ => null
    };
    public int checkSelfPermission(string permission) =>
      Device.grantedPermissions.Contains(permission) ? PackageManager.PERMISSION_GRANTED : PackageManager.PERMISSION_DENIED;
  }
}

namespace Android.android.app {
  public class Activity : Context {
    public Application getApplication() => Device.application;
    // Runs at once: the fake has one thread.
    public void runOnUiThread(UnityEngine.AndroidJavaRunnable action) => action();
  }
  public class Application : Context {}
}
