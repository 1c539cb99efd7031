/*
 * Routes one analytics event to each backend whose interface the event implements, in the order
 * GA, Firebase, Flurry, crunchy. An event implementing several interfaces goes to every matching
 * stage. Only the crunchy stage returns a result that is kept, and it is wrapped in the returned
 * report.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
// ReSharper disable PossibleNullReferenceException
#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsFanOut : 
    LORVARELAnalyticsPipelineStage<IAnalyticsEvent, LORVARELAnalyticsReport>, LORVARELAnalyticsPipelineStage<IAnalyticsEvent> 
  {
    /// <summary>
    /// Result given to events that are not crunchy events: a shared lazy value holding an
    /// unfulfilled future, so nothing waiting on it sees success.
    /// </summary>
    static readonly LazyVal<Future<bool>> crunchyNotSubmitted = F.lazyLift(Future<bool>.unfulfilled);

    public readonly LORVARELAnalyticsPipelineStage<IConvertableToGA> ga;
    public readonly LORVARELAnalyticsPipelineStage<IFirebaseEvent> firebase;
    public readonly LORVARELAnalyticsPipelineStage<IFlurryEvent> flurry;
    public readonly LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy;

    public LORVARELAnalyticsFanOut(
      LORVARELAnalyticsPipelineStage<IConvertableToGA> ga, LORVARELAnalyticsPipelineStage<IFirebaseEvent> firebase, 
      LORVARELAnalyticsPipelineStage<IFlurryEvent> flurry, LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>> crunchy
    ) {
      this.ga = ga; this.firebase = firebase; this.flurry = flurry; this.crunchy = crunchy;
    }

    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      // The as cast gives null when the event lacks the interface, and the loop over opt() runs
      // its body only for a matching event.
      foreach (var convertableGA in (data as IConvertableToGA).opt()) ga.report(convertableGA);
      foreach (var firebaseEvent in (data as IFirebaseEvent).opt()) firebase.report(firebaseEvent);
      foreach (var flurryEvent in (data as IFlurryEvent).opt()) flurry.report(flurryEvent);
      var crunchyResult = crunchyNotSubmitted;
      // Replaces the default result only when the event is a crunchy event.
      foreach (var crunchyEvent in (data as ICrunchyEvent).opt()) crunchyResult = crunchy.report(crunchyEvent);
      return new LORVARELAnalyticsReport(crunchyResult);
    }

    void LORVARELAnalyticsPipelineStage<IAnalyticsEvent>.report(IAnalyticsEvent data) => report(data);
  }
}
