/*
 * Development analytics that logs each event and, when crunchy parameters are given, sends crunchy
 * events through a crunchy stage with the default keep-alive; GA, Firebase and Flurry receive
 * nothing. Every call returns the same report, already successful, whatever the crunchy stage
 * returns.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsStackDevel : LORVARELAnalytics {
    /// <summary>
    /// One shared report whose crunchy result is a completed future of true.
    /// </summary>
    static readonly LORVARELAnalyticsReport reported = new LORVARELAnalyticsReport(F.lazyLift(Future.successful(true)));

    readonly ILog log;
    readonly Option<LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>>> customCrunchy;

    public LORVARELAnalyticsStackDevel([NotNull] Option<CrunchyParams> crunchyParams, ILog log) {
      this.log = log;
      // Keep-alive is always on here with the default period and time context, so its timer starts
      // as soon as this object is built.
      customCrunchy = crunchyParams.map(p => LORVARELAnalyticsStack.crunchy(p, ObroViaAnalytics.DEFAULT_KEEP_ALIVE.some(), log));
    }

    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      if (log.isDebug()) log.debug($"{nameof(LORVARELAnalyticsStackDevel)}: {data}");
      foreach (var crunchy in customCrunchy) {
        foreach (var evt in (data as ICrunchyEvent).opt()) crunchy.report(evt);
      }
      return reported;
    }
  }
}
