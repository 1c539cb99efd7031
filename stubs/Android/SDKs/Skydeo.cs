// Stand-in for the Skydeo SDK's Java side (com.skydeo.skydeosdk.Skydeo and its LOGGING_LEVEL enum): keeps what it was initialized with.
using Android.android.content;

namespace Android.com.skydeo.skydeosdk {
  public static class Skydeo {
    public static bool initialized { get; private set; }
    public static string campaignCode { get; private set; }
    public static string campaignSecret { get; private set; }
    // The three unnamed booleans Initialize gets, in order.
    public static bool[] flags { get; private set; }
    public static LOGGING_LEVEL loggingLevel { get; private set; }

    public static void Initialize(Context context, string code, string secret, bool a, bool b, bool c) {
      initialized = true; campaignCode = code; campaignSecret = secret; flags = new[] { a, b, c };
    }
    public static void setLoggingLevel(LOGGING_LEVEL level) => loggingLevel = level;

    public static void reset() { initialized = false; campaignCode = campaignSecret = null; flags = null; loggingLevel = null; }

    // Skydeo$LOGGING_LEVEL: a Java enum, its constants are objects.
    public sealed class LOGGING_LEVEL {
      public static readonly LOGGING_LEVEL FULL = new("FULL", 0), ERRORS = new("ERRORS", 1), NONE = new("NONE", 2);
      readonly string _name;
      readonly int _ordinal;
      LOGGING_LEVEL(string name, int ordinal) { _name = name; _ordinal = ordinal; }
      public string name() => _name;
      public int ordinal() => _ordinal;
      public override string ToString() => _name;
    }
  }
}
