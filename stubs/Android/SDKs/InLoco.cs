// Stand-in for the Java side of the maker's In Loco Media extension (com.beltelor.inlocomedia_data_monetization): counts the initSDK calls.
using Android.android.app;

namespace Android.com.beltelor.inlocomedia_data_monetization {
  public static class InlocomediaDataMonetizationApplicationExtension {
    public static int initCalls { get; private set; }

    public static void initSDK(Activity activity, string key, bool consent, bool log) => initCalls++;

    public static void reset() => initCalls = 0;
  }
}
