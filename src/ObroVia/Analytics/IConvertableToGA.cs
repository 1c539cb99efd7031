/*
 * Sends an event to a GA client by testing it against each of five IConvertableToGA* interfaces in
 * turn.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.ObroVia.Analytics {
  // An event that Google Analytics takes, in one of the IConvertableToGA* forms.
  public interface IConvertableToGA : IAnalyticsEvent {}

  public static class IConvertableToGAExts {
    /// <summary>
    /// Each test is independent. An event that implements several interfaces is sent once per
    /// interface, and one that implements none sends nothing. The plural forms send each item in
    /// the order returned.
    /// </summary>
    public static void submit(this IConvertableToGA convertable, IGAClient client) {
      foreach (var c in opt(convertable as IConvertableToGAEvent))
        client.Event(c.toGA());
      foreach (var c in opt(convertable as IConvertableToGAEvents))
        foreach (var evt in c.toGA()) client.Event(evt);
      foreach (var c in opt(convertable as IConvertableToGAAppView))
        client.AppView(c.toGA());
      foreach (var c in opt(convertable as IConvertableToGATiming))
        client.Timing(c.toGA());
      foreach (var c in opt(convertable as IConvertableToGATimings))
        foreach (var timing in c.toGA()) client.Timing(timing);
    }
  }
}
