/*
 * Base for analytics events identified by a string event name.
 */
namespace com.beltelor.ObroVia.Analytics {
  public interface INamedAnalyticsEvent : IAnalyticsEvent {
    string eventName { get; }
  }
}
