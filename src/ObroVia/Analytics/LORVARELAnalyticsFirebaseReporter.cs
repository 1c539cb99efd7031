/*
 * Converts an event's name and parameters into a Firebase event and logs it through the client.
 * When the conversion fails, nothing is sent; the collected errors are joined with newlines and
 * logged as a warning instead. Either way the result is unit.
 */
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using ILog = com.beltelor.LORVARELLib.Logger.ILog;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsFirebaseReporter : 
    LORVARELAnalyticsPipelineStage<IFirebaseEvent, Unit>, LORVARELAnalyticsPipelineStage<IFirebaseEvent> 
  {
    public readonly IFirebaseAnalytics firebaseClient;
    public readonly ILog log;

    public LORVARELAnalyticsFirebaseReporter(IFirebaseAnalytics firebaseClient, ILog log) {
      this.firebaseClient = firebaseClient;
      this.log = log;
    }

    public Unit report(IFirebaseEvent data) {
      var evt = FirebaseEvent.a(data.eventName, data.firebaseParams());
      if (log.isDebug()) { 
        log.debug($"{nameof(LORVARELAnalyticsFirebaseReporter)} event: {evt}");
      }
      // Runs only for a successful conversion and returns from inside, so the lines below are
      // reached only when the conversion failed.
      foreach (var ev in evt.rightValue) {
        firebaseClient.logEvent(ev);
        return F.unit;
      }
      // Reached only on failure, so the left side with the errors is present.
      var msg = evt.leftOrThrow.mkString("\n");
      if (log.isWarn()) log.warn($"{nameof(LORVARELAnalyticsFirebaseReporter)}:\n{msg}");
      return F.unit;
    }

    void LORVARELAnalyticsPipelineStage<IFirebaseEvent>.report(IFirebaseEvent data) => report(data);
  }
}
