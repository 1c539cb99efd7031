// Stand-in for the Java side of the maker's In Loco Media extension (com.beltelor.inlocomedia_data_monetization): keeps what initSDK was told.
using Android.android.app;

namespace Android.com.beltelor.inlocomedia_data_monetization {
  public static class InlocomediaDataMonetizationApplicationExtension {
    public static int initCalls { get; private set; }
    public static string appKey { get; private set; }
    public static bool hasConsent { get; private set; }
    public static bool logEnabled { get; private set; }

    public static void initSDK(Activity activity, string key, bool consent, bool log) {
      initCalls++; appKey = key; hasConsent = consent; logEnabled = log;
    }

    public static void reset() { initCalls = 0; appKey = null; hasConsent = logEnabled = false; }
  }
}
