/*
 * Forwards each event to the Flurry agent and returns unit. When the event's parameter dictionary
 * is empty, the name-only logEvent overload is used; otherwise the name and dictionary are both
 * passed. Nothing is filtered here.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsFlurryReporter : 
    LORVARELAnalyticsPipelineStage<IFlurryEvent, Unit>, LORVARELAnalyticsPipelineStage<IFlurryEvent> 
  {
    readonly IFlurryAgent flurryClient;

    public LORVARELAnalyticsFlurryReporter(IFlurryAgent flurryClient) { this.flurryClient = flurryClient; }

    public Unit report(IFlurryEvent data) {
      IDictionary<string, string> fp = data.flurryParams();
      if (fp.isEmpty()) flurryClient.logEvent(data.eventName);
      else flurryClient.logEvent(data.eventName, fp);
      return F.unit;
    }

    void LORVARELAnalyticsPipelineStage<IFlurryEvent>.report(IFlurryEvent data) => report(data);
  }
}
