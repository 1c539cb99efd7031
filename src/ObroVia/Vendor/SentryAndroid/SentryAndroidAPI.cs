/*
 * Routes error reports to a Java Sentry bridge class on Android. instance is Some only on Android,
 * where it forces creation of the single lazily built Bridge; the Bridge loads the Java class and
 * reads the DSN once. createOnError first pushes static tags, static extras and the optional user
 * to Java. It then returns a callback that, for each log event, merges dynamic and entry tags and
 * extras, lets addExtraData extend them, and calls Java report with the stack trace, level and
 * fingerprint. EventLevel mirrors the Java event level enum.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using UnityEngine;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;
using AndroidDroid = com.beltelor.LORVARELLib.Android.Droid;

namespace com.beltelor.ObroVia.Vendor.SentryAndroid {
  public static class SentryAndroidAPI {
    /// <summary>
    /// On Android, evaluating this field reads Bridge.instance, so the Java class lookup and DSN
    /// read happen during this class's static initialization. On other platforms the Bridge is
    /// never built.
    /// </summary>
    public static readonly Option<IBridge> instance =
      Application.platform == RuntimePlatform.Android
        ? F.some(Bridge.instance)
        : Option<IBridge>.None;

    public interface IBridge {
      ErrorReporter.OnError createOnError(SendOnErrorData sendData);
      string dsn { get; }
    }
  }

  internal class Bridge : SentryAndroidAPI.IBridge  {
    readonly AndroidJavaClass klass;

    Bridge() {
      klass = new AndroidJavaClass("com.beltelor.sentry_android.SentryAndroidBridge");
      // The DSN is fetched from Java once here and cached in the property.
      dsn = klass.CallStatic<string>("getDSN");
    }

    public string dsn { get; }
    /// <summary>
    /// The lazy value ensures at most one Bridge is constructed; instance forces it.
    /// </summary>
    static readonly LazyVal<SentryAndroidAPI.IBridge> _instance = F.lazy(() => new Bridge());
    public static SentryAndroidAPI.IBridge instance => _instance.strict;

    /// <summary>
    /// Each Tag is reduced to its s string before the dictionary is handed to Java as a map.
    /// </summary>
    void setStaticTags(IDictionary<string, Tag> tags) => klass.CallStatic(
      "setStaticTags",
      GCFreeHashMap.a(tags, tag => tag.s).map.java
    );

    void setStaticExtras(IDictionary<string, string> extras) => klass.CallStatic(
      "setStaticExtras",
      GCFreeHashMap.a(extras).map.java
    );

    /// <summary>
    /// Absent optional fields are passed as null. Empty extras are also sent as null rather than as
    /// an empty map.
    /// </summary>
    void setUser(UserInterface user) => klass.CallStatic(
      "setUser",
      user.id.map(_ => _.value).getOrNull(), user.username.getOrNull(),
      user.ipAddress.map(_ => _.value).getOrNull(), user.email.getOrNull(),
      user.extras.isEmpty() ? null : GCFreeHashMap.a(user.extras).map.java
    );

    void report(
      Option<Backtrace> stackTrace, string message,
      IDictionary<string, Tag> tags, IDictionary<string, string> extras,
      LogLevel level, Option<string[]> fingerPrint
    ) {
      // The argument order must match the Java static report method: the stack trace object or
      // null, message, the Java level object, a null fourth argument, the tags map, the extras
      // map, and the fingerprint array or null.
      klass.CallStatic(
        "report",
        stackTrace.map(a => createLorvarelSentryStackTrace(a.elements.a)).getOrNull(), message,
        EventLevel.fromLogLevel(level).java, null,
        GCFreeHashMap.a(tags, tag => tag.s).map.java,
        GCFreeHashMap.a(extras).map.java,
        fingerPrint.getOrNull()
      );
    }

    /// <summary>
    /// Builds three parallel arrays indexed by frame. A frame with no file info gets a null file
    /// and line number -1. For example, two frames where only the first has file info yield files
    /// [f, null] and lineNumbers [n, -1].
    /// </summary>
    AndroidJavaObject createLorvarelSentryStackTrace(ICollection<BacktraceElem> backTrace) {
      var functions = backTrace.ToArray(e => e.method);
      var files = backTrace.ToArray(
        e => e.fileInfo.fold<string>((string) null, fi => fi.file)
      );
      var lineNumbers = backTrace.ToArray(
        e => e.fileInfo.fold(-1, fi => fi.lineNo)
      );
      return AndroidDroid.csjo(
        klass,
        "getSentryStackTraceElems", functions, files, lineNumbers
      );
    }

    public ErrorReporter.OnError createOnError(SendOnErrorData sendData) {
      // Static tags, extras and user are set once per createOnError call, before the returned
      // callback can report any event.
      setStaticTags(sendData.staticTags);
      setStaticExtras(sendData.staticExtras);
      foreach (var user in sendData.userOpt) setUser(user);

      return logEvent => {
        // Starts from the current dynamic tags and adds the entry's converted tags. addExtraData
        // then writes into the same dictionary before it is sent.
        var tags = SentryAPI.dynamicTags()
          .addAll(logEvent.entry.tags.convertTags());
        sendData.addExtraData.addTagsToDictionary(tags);
        // Extras follow the same order as tags: dynamic extras, then the entry's extras, then
        // addExtraData.
        var extras = SentryAPI.dynamicExtras()
          .addAll(logEvent.entry.extras.convertExtras());
        sendData.addExtraData.addExtrasToDictionary(extras);
        // The fingerprint is always wrapped in Some, so the Java side receives the array that
        // toSentryFingerprint produced.
        report(
          logEvent.entry.backtrace, logEvent.entry.message,
          tags, extras, logEvent.level.asSentry(),
          logEvent.entry.toSentryFingerprint().some()
        );
      };
    }
  }

  /** Corresponds to io.sentry.event.Event.Level. */
  public sealed class EventLevel : Enum {
    /// <summary>
    /// Resolves each named constant against the Java enum io.sentry.event.Event$Level and wraps it
    /// in an EventLevel.
    /// </summary>
    static readonly EnumBuilder<EventLevel>
      builder = EnumBuilder.a(
        "io.sentry.event.Event$Level", jo => new EventLevel(jo)
      );

    public static readonly EventLevel FATAL = builder.a("FATAL");
    public static readonly EventLevel ERROR = builder.a("ERROR");
    public static readonly EventLevel WARNING = builder.a("WARNING");
    public static readonly EventLevel INFO = builder.a("INFO");
    public static readonly EventLevel DEBUG = builder.a("DEBUG");

    EventLevel(AndroidJavaObject java) : base(java) { }

    /// <summary>
    /// Maps each of the five log levels to the constant with the same name. Any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static EventLevel fromLogLevel(LogLevel level) {
      switch (level) {
        case LogLevel.FATAL: return FATAL;
        case LogLevel.ERROR: return ERROR;
        case LogLevel.WARNING: return WARNING;
        case LogLevel.INFO: return INFO;
        case LogLevel.DEBUG: return DEBUG;
        default: throw new System.ArgumentOutOfRangeException(nameof(level), level, null);
      }
    }
  }
}
