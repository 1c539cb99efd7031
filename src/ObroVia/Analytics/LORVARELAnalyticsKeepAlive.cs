/*
 * Wraps a pipeline stage and sends a fixed keep-alive event through it on a repeating timer. Every
 * reported event restarts that timer, so keep-alives are sent only while nothing else is reported.
 * The static factory fills in the default time context when none is given. The keep-alive event
 * type must be both a session keep-alive and the stage's input type, so it can go through the same
 * backing stage as ordinary events.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
// ReSharper disable ImplicitlyCapturedClosure
// ReSharper disable ParameterHidesMember
// ReSharper disable PossibleNullReferenceException

namespace com.beltelor.ObroVia.Analytics {
  public static class LORVARELAnalyticsKeepAlive {
    [PublicAPI]
    public static LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R> a<A, KeepAliveEvt, R>(
      [NotNull] LORVARELAnalyticsPipelineStage<A, R> backing, Duration keepAlivePeriod, 
      string forService, KeepAliveEvt keepAliveEvt, ILog log,
      ITimeContext timeContext = null
    ) 
    where A : IAnalyticsEvent where KeepAliveEvt : AE_SessionKeepAlive, A =>
      new LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R>(
        backing, keepAlivePeriod, forService, keepAliveEvt, log, timeContext.orDefault()
      );
  }

  public class LORVARELAnalyticsKeepAlive<A, KeepAliveEvt, R> : LORVARELAnalyticsPipelineStage<A, R>, LORVARELAnalyticsPipelineStage<A> 
  where A : IAnalyticsEvent where KeepAliveEvt : AE_SessionKeepAlive, A {
    public readonly LORVARELAnalyticsPipelineStage<A, R> backing;
    public readonly Duration keepAlivePeriod;
    public readonly string forService;
    public readonly ILog log;
    public readonly ITimeContext timeContext;
    public readonly KeepAliveEvt keepAliveEvt;

    /// <summary>
    /// The only mutable state: the currently running timer, replaced on every report.
    /// </summary>
    Coroutine keepAliveCoroutine;

    public LORVARELAnalyticsKeepAlive(
      [NotNull] LORVARELAnalyticsPipelineStage<A, R> backing, Duration keepAlivePeriod, 
      string forService, KeepAliveEvt keepAliveEvt, ILog log, ITimeContext timeContext
    ) {
      this.backing = backing; this.keepAlivePeriod = keepAlivePeriod; 
      this.forService = forService; this.log = log; this.keepAliveEvt = keepAliveEvt;
      this.timeContext = timeContext;
      // Started at construction, so keep-alives are sent even if no event is ever reported.
      keepAliveCoroutine = createKeepAliveCoroutine();
    }

    public R report(A data) {
      // Restarted before forwarding, so each reported event pushes the next keep-alive back by a
      // full period.
      updateKeepAlive();
      return backing.report(data);
    }

    void updateKeepAlive() {
      // The old timer is stopped before the new one is created, so each stage has one active
      // timer.
      keepAliveCoroutine.stop();
      keepAliveCoroutine = createKeepAliveCoroutine();
    }

    Coroutine createKeepAliveCoroutine() => timeContext.every(
      keepAlivePeriod, 
      // Keep alive event.
      () => {
        if (log.isVerbose()) log.verbose($"Dispatching analytics keep alive to {forService}");
        // Goes straight to the backing stage rather than through report, so keep-alives do not
        // restart their own timer.
        backing.report(keepAliveEvt);
        return true;
      },
      $"Analytics keep alive for {forService}"
    );

    void LORVARELAnalyticsPipelineStage<A>.report(A data) => report(data);
  }
}
