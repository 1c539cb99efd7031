/*
 * Names android.util.Log's priority values and lists them in one fixed array, from VERBOSE up to
 * ASSERT, for code that goes through them in order.
 */
using System.Collections.Immutable;

namespace com.beltelor.LORVARELLib.Android {
  // The priorities of android.util.Log.
  public enum AndroidLogLevel { VERBOSE = 2, DEBUG = 3, INFO = 4, WARN = 5, ERROR = 6, ASSERT = 7 }

  public static class AndroidLogLevels {
    public static readonly ImmutableArray<AndroidLogLevel> levels = ImmutableArray.Create(
      AndroidLogLevel.VERBOSE, AndroidLogLevel.DEBUG, AndroidLogLevel.INFO, AndroidLogLevel.WARN,
      AndroidLogLevel.ERROR, AndroidLogLevel.ASSERT
    );
  }
}
