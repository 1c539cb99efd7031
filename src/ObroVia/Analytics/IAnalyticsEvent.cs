namespace com.beltelor.ObroVia.Analytics {
  // An event that LORVARELAnalytics can report.
  public interface IAnalyticsEvent {}
}
