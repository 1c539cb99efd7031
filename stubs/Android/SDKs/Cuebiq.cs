// Stand-in for the Cuebiq SDK's Java side (com.cuebiq.cuebiqsdk.CuebiqSDK): keeps the COPA flag it was told.
using Android.android.content;

namespace Android.com.cuebiq.cuebiqsdk {
  public static class CuebiqSDK {
    // Null until the app tells it.
    public static bool? userCOPAProtected { get; private set; }

    public static void setUserCOPAProtected(Context context, bool isCOPAProtected) => userCOPAProtected = isCOPAProtected;
    public static void testIntegration(Context context) {}

    public static void reset() => userCOPAProtected = null;
  }
}
