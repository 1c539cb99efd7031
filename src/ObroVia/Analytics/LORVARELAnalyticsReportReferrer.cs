/*
 * Reports a referrer, if present, through the analytics stack, flagged as first-time until a
 * first-time report is confirmed. The stored flag is set only when the crunchy result succeeds, so
 * a failed delivery leaves later calls first-time too.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public static class LORVARELAnalyticsReportReferrer {
    /// <summary>
    /// Persisted player preference, false until a first-time referrer report succeeds.
    /// </summary>
    public static readonly PrefVal<bool> referrerReported =
      PrefVal.player.boolean("LORVARELAnalyticsReal_referrerReported", false);

    public static void report(
      LORVARELAnalytics backing, Ref<bool> referrerReported, Option<GAReferrer> referrerOpt
    ) {
      foreach (var referrer in referrerOpt) {
        var firstTime = !referrerReported.value;
        // The report is built and sent before the flag is checked again, so it carries the flag's
        // value at call time.
        var report = backing.report(new AE_Referrer(referrer, firstTime));
        // Only capture referrer after crunchy received it to prevent race conditions.
        if (firstTime) 
          report.crunchyResult.strict.onComplete(success => { if (success) referrerReported.value = true; });
      }
    }
  }
}
