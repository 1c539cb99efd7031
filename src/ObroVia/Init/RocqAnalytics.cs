/*
 * Exposes one shared instance, which is always the no-op implementation.
 */
namespace com.beltelor.ObroVia.Init {
  public static class RocqAnalytics {
    public static readonly IRocqAnalytics instance = new RocqAnalyticsNoOp();
  }
}
