/*
 * Builds subsystems that start only once their input can be read, and hands out their result
 * through a future. Each call to tryInit reads the source, maps it and, on success, completes the
 * promise that the future is built on. Analytics events record each outcome. A mapper that returns
 * None stops all later attempts, while a missing source leaves the subsystem open to retries.
 */
using System;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Init {
  public static class DelayedInitSubsystem {
    /// <summary>
    /// Lets callers build the generic subsystem without spelling out both type arguments, because
    /// they are inferred from the delegates.
    /// </summary>
    public static IDelayedInitSubsystem<MapResult> a<Source, MapResult>(
      Fn<Option<Source>> readSource, Fn<Source, Option<MapResult>> mapper,
      string name, ILog log, LORVARELAnalytics analytics
    ) => new DelayedInitSubsystem<Source, MapResult>(readSource, mapper, name, log, analytics);
  }

  public class DelayedInitSubsystem<Source, MapResult> : IDelayedInitSubsystem<MapResult> {
    public Future<MapResult> future { get; }
    readonly Fn<Option<Source>> readSource;
    readonly Promise<MapResult> promise;
    public string name { get; }
    public ILog log { get; }
    public LORVARELAnalytics analytics { get; }
    readonly Fn<Source, Option<MapResult>> mapper;
    /// <summary>
    /// Once this is set it never resets, so one None from the mapper disables the subsystem for
    /// good.
    /// </summary>
    bool mapperReturnedNone;

    public DelayedInitSubsystem(
      Fn<Option<Source>> readSource, Fn<Source, Option<MapResult>> mapper,
      string name, ILog log, LORVARELAnalytics analytics
    ) {
      future = Future<MapResult>.async(out promise);
      this.readSource = readSource;
      this.mapper = mapper;
      this.name = name;
      this.log = log;
      this.analytics = analytics;
    }

    public Option<MapResult> tryInit() {
      if (mapperReturnedNone) {
        if (log.isDebug()) log.debug($"{name} not trying to init, mapper returned None before!");
        return Option<MapResult>.None;
      }
      // The future completes only through the promise below, so later calls return the stored
      // result without reading the source again.
      if (future.isCompleted) {
        if (log.isDebug()) log.debug($"{name} already initialized!");
        return future.value;
      }
      var maybeSource = readSource();
      if (maybeSource.isSome) {
        var source = maybeSource.get;
        if (log.isDebug()) log.debug($"Initializing {nameof(DelayedInitSubsystem)} {name}");
        var maybeResult = mapper(source);
        if (maybeResult.isSome) {
          // The try covers the success report, the log line and the promise completion. A throw
          // from any of them is logged and reported as Error, and maybeResult is still returned.
          try {
            analytics.report(new AE_Subsystem(name, AE_Subsystem.Kind.Success));
            if (log.isDebug()) log.debug($"Initializing {nameof(DelayedInitSubsystem)} {name} success.");
            promise.complete(maybeResult.get);
          }
          catch (Exception e) {
            log.error($"Error while trying to init subsystem {name}", e);
            analytics.report(new AE_Subsystem(name, AE_Subsystem.Kind.Error));
          }
        }
        else {
          mapperReturnedNone = true;
          analytics.report(new AE_Subsystem(name, AE_Subsystem.Kind.MapperNone));
        }

        // The caller gets the mapper's own result, whether Some or None.
        return maybeResult;
      }

      // No flag is set here, so a later tryInit reads the source again.
      if (log.isDebug()) log.debug($"Try init {nameof(DelayedInitSubsystem)} {name}: no source");
      analytics.report(new AE_Subsystem(name, AE_Subsystem.Kind.NoSource));
      return Option<MapResult>.None;
    }
  }
}
