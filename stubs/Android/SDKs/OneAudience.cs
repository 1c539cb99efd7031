// Stand-in for the OneAudience SDK's Java side (com.oneaudience.sdk.OneAudience): keeps the app key and opt-out state.
using Android.android.content;

namespace Android.com.oneaudience.sdk {
  public static class OneAudience {
    public static string appKey { get; private set; }
    public static bool initialized { get; private set; }
    public static bool optedOut { get; private set; }

    public static void init(Context context, string key) { appKey = key; initialized = true; optedOut = false; }
    public static void optOut() => optedOut = true;

    public static void reset() { appKey = null; initialized = optedOut = false; }
  }
}
