/*
 * Provides two singleton keep-alive events, one for GA and one for Crunchy, which share the name
 * session_keep_alive through an abstract base. Private constructors leave each static instance as
 * the only object of its class.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public abstract class AE_SessionKeepAlive : IAnalyticsEvent {
    public const string EVENT_NAME = "session_keep_alive";
  }

  /**
   * This event is used to extend GAs session timeout.
   * */
  public class AE_GASessionKeepAlive : AE_SessionKeepAlive, IConvertableToGAEvent {
    public string eventName => EVENT_NAME;

    AE_GASessionKeepAlive() {}

    private static readonly GAEvent gaEvent = new GAEvent(EVENT_NAME);
    public static readonly AE_GASessionKeepAlive instance = new AE_GASessionKeepAlive();

    /// <summary>
    /// Every call hands back the same cached GAEvent, whereas the Crunchy getter builds a new
    /// CrunchyData on each read.
    /// </summary>
    public GAEvent toGA() => gaEvent;
  }

  public class AE_CrunchySessionKeepAlive : AE_SessionKeepAlive, ICrunchyEvent {
    public CrunchyData crunchy => new CrunchyData(EVENT_NAME, CrunchyData.emptyParams);

    public static readonly AE_CrunchySessionKeepAlive instance = new AE_CrunchySessionKeepAlive();
    AE_CrunchySessionKeepAlive() {}
  }
}
