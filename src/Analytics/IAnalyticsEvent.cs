namespace com.beltelor.ObroVia.Analytics {
  // An event that LORVARELAnalytics can report.
  public interface IAnalyticsEvent {}

  // An event that Google Analytics takes, in one of the IConvertableToGA* forms.
  public interface IConvertableToGA : IAnalyticsEvent {}
}
