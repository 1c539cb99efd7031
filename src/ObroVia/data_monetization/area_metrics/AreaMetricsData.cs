namespace com.beltelor.ObroVia.data_monetization.area_metrics {
  // What the Area Metrics SDK is started with; no implementation of IAreaMetrics reads it yet.
  public struct AreaMetricsData {}
}
