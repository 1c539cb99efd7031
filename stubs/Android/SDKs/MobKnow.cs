// Stand-in for the MobKnow (Mars Media) SDK's Java side (com.mobknowsdk.sdk.MobKnowSdk): keeps the app state it was set to.
using Android.android.content;

namespace Android.com.mobknowsdk.sdk {
  public static class MobKnowSdk {
    // As given ("true"/"false"); null until set.
    public static string app { get; private set; }
    public static bool active => app == "true";

    public static bool setApp(Context context, string value) { app = value; return true; }

    public static void reset() => app = null;
  }
}
