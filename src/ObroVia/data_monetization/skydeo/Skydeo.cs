/*
 * Defines the Skydeo facade, whose shared instance is the logging-only variant on every platform.
 * An Android variant can initialize the SDK and set its log level through the Java class on the UI
 * thread, with LoggingLevel wrapping the Java enum constants. SkydeoBakedData holds the campaign
 * code and secret.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.skydeo {
  public static class Skydeo {
    /// <summary>
    /// There is no platform check: every platform gets SkydeoNoOp.
    /// </summary>
    public static readonly ISkydeo instance = new SkydeoNoOp();
  }

  class SkydeoNoOp : ISkydeo {
    public void init(string campaignCode, string campaignSecret) {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(SkydeoNoOp)}#{nameof(init)}");
    }
  }

  public sealed class LoggingLevel : Enum {
    /// <summary>
    /// Takes the Java enum's binary name, with $ marking the nested type, and a factory that wraps
    /// each Java object in a LoggingLevel.
    /// </summary>
    static readonly EnumBuilder<LoggingLevel> builder = EnumBuilder.a(
      "com.skydeo.skydeosdk.Skydeo$LOGGING_LEVEL", jo => new LoggingLevel(jo)
    );
    public static readonly LoggingLevel FULL = builder.a("FULL");
    public static readonly LoggingLevel ERRORS = builder.a("ERRORS");
    public static readonly LoggingLevel NONE = builder.a("NONE");

    /// <summary>
    /// Private, so instances come only through the builder's factory.
    /// </summary>
    LoggingLevel(AndroidJavaObject java) : base(java) {}
  }


  class SkydeoAndroid : ISkydeo {
    static void withClass(System.Act<AndroidJavaClass> action) {
      AndroidActivity.runOnUI(() => {
        using(var klass = new AndroidJavaClass("com.skydeo.skydeosdk.Skydeo"))
          action(klass);
      });
    }

    public void init(string campaignCode, string campaignSecret) {
      if (Log.d.isDebug()) {
        Log.d.debug(
          $"Activating {nameof(ISkydeo)} with {nameof(campaignCode)}={campaignCode}"
        );
      }
      withClass(
        klass => {
          klass.CallStatic(
            "Initialize", AndroidActivity.current.java, campaignCode, campaignSecret, true, true, true
          );
          if (Log.d.isDebug()) Log.d.debug($"{nameof(ISkydeo)} activated.");
        }
      );
    }

    public void setLoggingLevel(LoggingLevel loggingLevel) {
      // Returns at once off Android, so loggingLevel.java is not read there.
      if (Application.platform != RuntimePlatform.Android) return;
      // Runs on the UI thread like init, passing the wrapped Java enum value.
      withClass(klass => klass.CallStatic("setLoggingLevel", loggingLevel.java));
    }
  }

  public class SkydeoBakedData {
    public readonly string campaignCode;
    public readonly string campaignSecret;

    public SkydeoBakedData(string campaignCode, string campaignSecret) {
      this.campaignCode = campaignCode;
      this.campaignSecret = campaignSecret;
    }

    public override string ToString() => $"{nameof(SkydeoBakedData)}[" +
      $"{nameof(campaignCode)}: {campaignCode}, " +
      $"{nameof(campaignSecret)}: {campaignSecret}" +
      "]";
  }
}
