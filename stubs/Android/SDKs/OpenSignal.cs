// Stand-in for the Java side of the maker's OpenSignal extension (com.beltelor.open_signal): keeps whether data collection runs.
using Android.android.app;

namespace Android.com.beltelor.open_signal {
  public static class OpenSignalApplicationExtension {
    public static bool collecting { get; private set; }
    public static int calls { get; private set; }

    public static void startDataCollection(Activity activity) { calls++; collecting = true; }
    public static void stopDataCollection(Activity activity) { calls++; collecting = false; }

    public static void reset() { collecting = false; calls = 0; }
  }
}
