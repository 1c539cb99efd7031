// Stand-in for the Java side of the maker's Sentry bridge (com.beltelor.sentry_android.SentryAndroidBridge):
// it keeps the static tags and user, and records each report instead of sending it to Sentry.
using System.Collections.Generic;
using System.Linq;
using Android.java.util;

namespace Android.com.beltelor.sentry_android {
  public class SentryAndroidBridge {
    public class Frame {
      public readonly string function, file;
      public readonly int line;
      public Frame(string function, string file, int line) { this.function = function; this.file = file; this.line = line; }
      public override string ToString() => $"{function} ({file}:{line})";
    }

    public class Report {
      public Frame[] stackTrace;
      public string message, level;
      public Dictionary<object, object> tags, extras;
    }

    public static string dsn = "https://public@sentry.example/1";
    public static Dictionary<object, object> staticTags = new();
    public static string[] user;
    public static readonly List<Report> reports = new();

    public static string getDSN() => dsn;
    public static void setStaticTags(HashMap tags) => staticTags = new(tags.entries);
    public static void setStaticExtras(HashMap extras) {}
    public static void setUser(string id, string username, string ipAddress, string email, HashMap extras) =>
      user = new[] { id, username, ipAddress, email };

    public static Frame[] getSentryStackTraceElems(string[] functions, string[] files, int[] lineNumbers) =>
      functions.Select((f, i) => new Frame(f, files[i], lineNumbers[i])).ToArray();

    public static void report(
      Frame[] stackTrace, string message, io.sentry.@event.Event.Level level, object culprit,
      HashMap tags, HashMap extras, string[] fingerprint
    ) => reports.Add(new Report {
      stackTrace = stackTrace, message = message, level = level.name(), tags = new(tags.entries), extras = new(extras.entries)
    });

    public static void reset() {
      staticTags = new();
      user = null;
      reports.Clear();
    }
  }
}

namespace Android.io.sentry.@event {
  public class Event {
    public class Level {
      public static readonly Level FATAL = new("FATAL"), ERROR = new("ERROR"), WARNING = new("WARNING"),
        INFO = new("INFO"), DEBUG = new("DEBUG");
      readonly string _name;
      Level(string name) { _name = name; }
      public string name() => _name;
    }
  }
}
