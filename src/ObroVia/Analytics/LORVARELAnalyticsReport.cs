/*
 * Result of reporting one event: it holds only the crunchy stage's lazy delivery result.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public struct LORVARELAnalyticsReport {
    public readonly LazyVal<Future<bool>> crunchyResult;

    public LORVARELAnalyticsReport(LazyVal<Future<bool>> crunchyResult) {
      this.crunchyResult = crunchyResult;
    }
  }
}
