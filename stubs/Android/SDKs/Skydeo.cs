// Stand-in for the Skydeo SDK's Java side (com.skydeo.skydeosdk.Skydeo and its LOGGING_LEVEL enum): takes the calls.
using Android.android.content;

namespace Android.com.skydeo.skydeosdk {
  public static class Skydeo {
    public static void Initialize(Context context, string code, string secret, bool a, bool b, bool c) {}
    public static void setLoggingLevel(LOGGING_LEVEL level) {}

    // Skydeo$LOGGING_LEVEL: a Java enum, its constants are objects.
    public sealed class LOGGING_LEVEL {
      public static readonly LOGGING_LEVEL FULL = new("FULL"), ERRORS = new("ERRORS"), NONE = new("NONE");
      readonly string _name;
      LOGGING_LEVEL(string name) { _name = name; }
      public override string ToString() => _name;
    }
  }
}
