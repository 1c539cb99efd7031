/*
 * Pipeline stage that hands each GA-convertible event to the GA client by letting the event submit
 * itself, then returns unit; which GA calls are made is decided by the event.
 */
using com.beltelor.LORVARELLib.Functional;
using IGAClient = com.beltelor.GoogleAnalytics.IGAClient;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsGAReporter : 
    LORVARELAnalyticsPipelineStage<IConvertableToGA, Unit>, LORVARELAnalyticsPipelineStage<IConvertableToGA> 
  {
    public readonly IGAClient gaClient;

    public LORVARELAnalyticsGAReporter(IGAClient gaClient) { this.gaClient = gaClient; }

    void LORVARELAnalyticsPipelineStage<IConvertableToGA>.report(IConvertableToGA data) => report(data);

    public Unit report(IConvertableToGA data) {
      data.submit(gaClient);
      return F.unit;
    }
  }
}
