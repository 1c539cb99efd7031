// Stand-in for the Android device's Java side: the host-facing Device helper, UnityPlayer, Activity and Context.
using System.Collections.Generic;
using Android.android.app;
using Android.android.content;

namespace Android {
  // Not Android API: what the host uses to set up the device and read back what the app did.
  public static class Device {
    public static readonly Activity activity = new();
    public static readonly Application application = new();
    static readonly Dictionary<string, SharedPreferences> s_Prefs = new();

    public static SharedPreferences sharedPreferences(string name) =>
      s_Prefs.TryGetValue(name, out var p) ? p : s_Prefs[name] = new SharedPreferences();

    public static void reset() {
      s_Prefs.Clear();
      com.unity3d.player.UnityPlayer.currentActivity = activity;
    }
  }
}

namespace Android.com.unity3d.player {
  public class UnityPlayer {
    public static Activity currentActivity = Device.activity;
  }
}

namespace Android.android.content {
  public abstract class Context {
    public Context getApplicationContext() => Device.application;
    public SharedPreferences getSharedPreferences(string name, int mode) => Device.sharedPreferences(name);
  }
}

namespace Android.android.app {
  public class Activity : Context {}
  public class Application : Context {}
}
