/*
 * Builds the production analytics pipeline and routes every event through a fan-out to GA,
 * Firebase, Flurry and crunchy. GA events pass the whitelist filter first, then, when a keep-alive
 * period is given, a keep-alive wrapper, then the GA reporter; crunchy gets the same optional
 * keep-alive wrapper. Firebase and Flurry have neither. The chain is built once in the constructor
 * and report only delegates to it.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>
  /// Stack of <see cref="LORVARELAnalytics"/> constructed of <see cref="LORVARELAnalyticsPipelineStage{T}"/>. 
  /// Arguments required for creation are pulled out to ctor.
  /// </summary>
  public class LORVARELAnalyticsStack : LORVARELAnalytics {
    readonly LORVARELAnalyticsFanOut fanOut;

    public LORVARELAnalyticsStack(
      LORVARELAnalyticsDependencies deps, ILog log, Option<Duration> useKeepAlive,
      ITimeContext timeContext = null
    ) {
      // Resolved once so both keep-alive wrappers share the same time context.
      timeContext = timeContext.orDefault();
      var gaReporter = new LORVARELAnalyticsGAReporter(deps.gaClient);
      // The whitelist wraps the keep-alive, so a dropped event neither reaches GA nor restarts the
      // GA keep-alive timer.
      var ga = LORVARELAnalyticsWhitelist.a(
        useKeepAlive.fold<LORVARELAnalyticsPipelineStage<IConvertableToGA, Unit>>(() => gaReporter,
          keepAlive => LORVARELAnalyticsKeepAlive.a(
            gaReporter, keepAlive, "ga", AE_GASessionKeepAlive.instance,
            log, timeContext
          )
        ), deps.settings.gaWhitelist, log
      );
      var firebase = new LORVARELAnalyticsFirebaseReporter(deps.firebaseAnalytics, log);
      var flurry = new LORVARELAnalyticsFlurryReporter(deps.flurry);
      var crunchy = LORVARELAnalyticsStack.crunchy(deps.crunchy, useKeepAlive, log, timeContext);
      fanOut = new LORVARELAnalyticsFanOut(ga, firebase, flurry, crunchy);
    }

    /// <summary>
    /// Also used by the development stack; builds the crunchy reporter and wraps it in a keep-alive
    /// when a period is given.
    /// </summary>
    public static LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy(
      [NotNull] CrunchyParams crunchyParams, 
      Option<Duration> useKeepAlive, 
      ILog log, ITimeContext timeContext = null
    ) {
      var crunchyReporter = new LORVARELAnalyticsCrunchyReporter(crunchyParams, log);
      return useKeepAlive.fold<LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>>>(
        crunchyReporter,
        keepAlive => LORVARELAnalyticsKeepAlive.a(
          crunchyReporter, keepAlive, "crunchy", AE_CrunchySessionKeepAlive.instance,
          log, timeContext
        )
      );
    }

    public LORVARELAnalyticsReport report(IAnalyticsEvent data) => fanOut.report(data);
  }
}
