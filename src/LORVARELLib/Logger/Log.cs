using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public interface ILog {
    Log.Level level { get; set; }
    bool willLog(Log.Level l);
    void log(Log.Level l, LogEntry entry);
  }

  public static class Log {
    public enum Level : byte { NONE, ERROR, WARN, INFO, DEBUG, VERBOSE }

    public static readonly ILog @default = new UnityLog(Debug.isDebugBuild ? Level.DEBUG : Level.INFO);
    public static ILog d => @default;
  }

  public struct LogEntry {
    public readonly string message;
    public readonly Exception maybeException;
    public readonly UnityEngine.Object context;

    public LogEntry(string message, Exception maybeException = null, UnityEngine.Object context = null) {
      this.message = message;
      this.maybeException = maybeException;
      this.context = context;
    }

    public static LogEntry simple(string message, UnityEngine.Object context = null) =>
      new LogEntry(message, context: context);

    public override string ToString() => maybeException == null ? message : $"{message}: {maybeException}";
  }

  // Writes to Unity's console.
  public class UnityLog : ILog {
    public Log.Level level { get; set; }

    public UnityLog(Log.Level level) { this.level = level; }

    public bool willLog(Log.Level l) => l <= level;

    public void log(Log.Level l, LogEntry entry) {
      if (!willLog(l)) return;
      var msg = $"[{l}] {entry}";
      if (l == Log.Level.ERROR) Debug.LogError(msg, entry.context);
      else if (l == Log.Level.WARN) Debug.LogWarning(msg, entry.context);
      else Debug.Log(msg, entry.context);
    }
  }

  public static class ILogExts {
    public static bool isVerbose(this ILog log) => log.willLog(Log.Level.VERBOSE);
    public static bool isDebug(this ILog log) => log.willLog(Log.Level.DEBUG);
    public static bool isInfo(this ILog log) => log.willLog(Log.Level.INFO);
    public static bool isWarn(this ILog log) => log.willLog(Log.Level.WARN);

    public static void verbose(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.VERBOSE, LogEntry.simple(msg, context));
    public static void info(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.INFO, LogEntry.simple(msg, context));
    public static void debug(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.DEBUG, LogEntry.simple(msg, context));
    public static void warn(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.WARN, LogEntry.simple(msg, context));
    public static void error(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.ERROR, LogEntry.simple(msg, context));
  }
}
