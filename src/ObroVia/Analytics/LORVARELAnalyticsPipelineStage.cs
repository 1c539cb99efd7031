/*
 * Pipeline stage contracts: one consumes events, the other also returns a result.
 */
namespace com.beltelor.ObroVia.Analytics {
  public interface LORVARELAnalyticsPipelineStage<in A> where A : IAnalyticsEvent {
    void report(A data);
  }

  public interface LORVARELAnalyticsPipelineStage<in A, out R> : LORVARELAnalyticsPipelineStage<A> where A : IAnalyticsEvent {
    R report(A data);
  }
}
