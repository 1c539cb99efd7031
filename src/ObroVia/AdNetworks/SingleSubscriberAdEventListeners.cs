/*
 * Forwards shown, clicked and closed calls to one subscribed ReportAdEvents callback; each
 * subscribe replaces the previous one, and before any subscribe events are only logged as errors.
 */
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  /** Event listeners that support only a single subscribed method instance. */
  public class SingleSubscriberAdEventListeners {
    static readonly ReportAdEvents defaultReport = evt =>
      Log.d.error($"{nameof(SingleSubscriberAdEventListeners)}.{nameof(report)}({evt}) called when nobody subscribed to it");
    public void shown() => report(AdEvent.Shown);
    public void clicked() => report(AdEvent.Clicked);
    public void closed() => report(AdEvent.Closed);

    ReportAdEvents report = defaultReport;

    /// <summary>
    /// Overwrites any earlier subscriber rather than adding to it.
    /// </summary>
    public void subscribe(ReportAdEvents report) => this.report = report;
  }
}
