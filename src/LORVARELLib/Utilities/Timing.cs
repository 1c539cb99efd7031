using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Utilities {
  // Measures how long named scopes take.
  public interface ITiming {
    void openScope(string name);
    void closeScope();
    IDisposable frameScope(string name);
  }

  public class TimingNoOp : ITiming {
    public static readonly TimingNoOp instance = new TimingNoOp();
    TimingNoOp() {}

    public void openScope(string name) {}
    public void closeScope() {}
    public IDisposable frameScope(string name) => Subscription.empty;
  }

  // Writes each closed scope and how long it took to the log.
  public class LoggingTiming : ITiming {
    readonly ILog log;
    readonly Log.Level level;
    readonly Stack<KeyValuePair<string, Stopwatch>> scopes = new Stack<KeyValuePair<string, Stopwatch>>();

    public LoggingTiming(ILog log, Log.Level level) {
      this.log = log;
      this.level = level;
    }

    public void openScope(string name) => scopes.Push(new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew()));

    public void closeScope() {
      if (scopes.Count == 0) return;
      var scope = scopes.Pop();
      if (log.willLog(level)) log.log(level, LogEntry.simple($"[Timing] {scope.Key}: {scope.Value.ElapsedMilliseconds} ms"));
    }

    public IDisposable frameScope(string name) {
      openScope(name);
      return new Subscription(closeScope);
    }
  }

  public static class ITimingExts {
    // Timing that is written to the log only when it logs at that level.
    public static ITiming ifLogLevel(this ITiming timing, Log.Level level, ILog log) =>
      log.willLog(level) ? new LoggingTiming(log, level) : timing;
  }
}
