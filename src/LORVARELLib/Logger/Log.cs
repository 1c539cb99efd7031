/*
 * A levelled logging API over Unity's console. ILog is the interface. UnityLog writes the entries
 * whose level passes willLog and then raises Log.onLogEvent, which error reporters subscribe to,
 * while ScopedLog wraps another log and prefixes each message. ILogExts turns a plain message or
 * an exception into a LogEntry; error with a plain message captures a backtrace where it is
 * called, and the exception overloads take the exception's own trace.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger {
  public interface ILog {
    Log.Level level { get; set; }
    bool willLog(Log.Level l);
    void log(Log.Level l, LogEntry entry);
  }

  public static class Log {
    /// <summary>
    /// Lower values are more severe; a log set to a level writes that level and all lower ones.
    /// </summary>
    public enum Level : byte { NONE, ERROR, WARN, INFO, DEBUG, VERBOSE }

    /// <summary>
    /// Debug builds start at DEBUG and others at INFO, so verbose output is dropped by default.
    /// </summary>
    public static readonly ILog @default = new UnityLog(Debug.isDebugBuild ? Level.DEBUG : Level.INFO);
    public static ILog d => @default;

    // Every entry that a log writes, for the error reporters.
    public static event Act<LogEvent> onLogEvent;
    /// <summary>
    /// The null-conditional call means raising the event with no subscribers does nothing.
    /// </summary>
    internal static void logged(LogEvent e) => onLogEvent?.Invoke(e);
  }

  public struct LogEvent {
    public readonly Log.Level level;
    public readonly LogEntry entry;

    public LogEvent(Log.Level level, LogEntry entry) {
      this.level = level;
      this.entry = entry;
    }
  }

  public struct LogEntry {
    public readonly string message;
    public readonly ImmutableArray<Tpl<string, string>> tags, extras;
    public readonly Option<Backtrace> backtrace;
    public readonly Option<UnityEngine.Object> context;

    public LogEntry(
      string message, ImmutableArray<Tpl<string, string>> tags = default, ImmutableArray<Tpl<string, string>> extras = default,
      Option<Backtrace> backtrace = default, Option<UnityEngine.Object> context = default
    ) {
      this.message = message;
      // Default arrays are replaced by Empty, so entries built by a constructor can be enumerated
      // without an IsDefault check.
      this.tags = tags.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : tags;
      this.extras = extras.IsDefault ? ImmutableArray<Tpl<string, string>>.Empty : extras;
      this.backtrace = backtrace;
      this.context = context;
    }

    // The older form: its details are the extras.
    public LogEntry(string message, ImmutableArray<Tpl<string, string>> details) : this(message, extras: details) {}

    public static LogEntry simple(string message, UnityEngine.Object context = null) =>
      new LogEntry(message, context: context.opt());

    // The exception's type and message, with the stack trace where it was thrown.
    public static LogEntry fromException(string message, Exception e) =>
      new LogEntry($"{message}: {e.GetType().Name}: {e.Message}", backtrace: Backtrace.fromException(e));

    public LogEntry withMessage(Fn<string, string> f) => new LogEntry(f(message), tags, extras, backtrace, context);

    public override string ToString() => message;
  }

  // Writes to Unity's console.
  public class UnityLog : ILog {
    public Log.Level level { get; set; }

    public UnityLog(Log.Level level) { this.level = level; }

    /// <summary>
    /// Worked example: at level INFO (3), WARN (2) passes and DEBUG (4) is dropped.
    /// </summary>
    public bool willLog(Log.Level l) => l <= level;

    public void log(Log.Level l, LogEntry entry) {
      if (!willLog(l)) return;
      var msg = $"[{l}] {entry}";
      if (l == Log.Level.ERROR) Debug.LogError(msg, entry.context.getOrNull());
      else if (l == Log.Level.WARN) Debug.LogWarning(msg, entry.context.getOrNull());
      else Debug.Log(msg, entry.context.getOrNull());
      // Raised after the console write and only for entries that passed willLog, so a level change
      // also limits what reporters see.
      Log.logged(new LogEvent(l, entry));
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
    public static void warn(this ILog log, LogEntry entry) => log.log(Log.Level.WARN, entry);
    public static void error(this ILog log, string msg, UnityEngine.Object context = null) =>
      log.log(Log.Level.ERROR, new LogEntry(msg, backtrace: Backtrace.generateFromHere(), context: context.opt()));
    public static void error(this ILog log, string msg, Exception e) => log.log(Log.Level.ERROR, LogEntry.fromException(msg, e));
    /// <summary>
    /// The type name becomes the message as well, so the text reads like
    /// "InvalidOperationException: InvalidOperationException: #get on None".
    /// </summary>
    public static void error(this ILog log, Exception e) => log.error(e.GetType().Name, e);
    public static void error(this ILog log, LogEntry entry) => log.log(Log.Level.ERROR, entry);
    public static void error(this ILog log, Data.ErrorMsg err) => log.log(Log.Level.ERROR, LogEntry.simple(err.s));
    public static void log(this ILog log, Log.Level level, string msg) => log.log(level, LogEntry.simple(msg));

    // A log that puts the scope before each message.
    public static ILog withScope(this ILog log, string scope) => new ScopedLog(log, scope);
  }

  class ScopedLog : ILog {
    readonly ILog backing;
    readonly string scope;

    public ScopedLog(ILog backing, string scope) {
      this.backing = backing;
      this.scope = scope;
    }

    /// <summary>
    /// Sets pass through, so changing a scoped log's level changes the backing log too, along with
    /// every other wrapper of it.
    /// </summary>
    public Log.Level level { get => backing.level; set => backing.level = value; }
    public bool willLog(Log.Level l) => backing.willLog(l);
    /// <summary>
    /// Only the message changes, while tags, extras, backtrace and context are kept; the scope
    /// "Net" turns "timeout" into "Net timeout".
    /// </summary>
    public void log(Log.Level l, LogEntry entry) => backing.log(l, entry.withMessage(m => $"{scope} {m}"));
  }
}
