// Stand-in for the Huq SDK's Java side (io.huq.sourcekit.HISourceKit): a singleton that keeps its recording state and API key.
using Android.android.app;

namespace Android.io.huq.sourcekit {
  public class HISourceKit {
    static readonly HISourceKit instance = new();
    public static bool recording { get; private set; }
    public static string apiKey { get; private set; }

    HISourceKit() {}
    public static HISourceKit getInstance() => instance;

    public void recordWithAPIKey(string key, Application app) { apiKey = key; recording = true; }
    public void stopRecording() => recording = false;

    public static void reset() { recording = false; apiKey = null; }
  }
}
