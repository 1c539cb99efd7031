/*
 * Wraps a Flurry event name and its parameter dictionary, and hands back that same dictionary
 * rather than a copy.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;

namespace com.beltelor.ObroVia.Analytics {
  public class FlurryEvent : IFlurryEvent {
    public string eventName { get; }
    public readonly IDictionary<string, string> flurryParams;

    public FlurryEvent(string eventName, IDictionary<string, string> flurryParams) {
      this.eventName = eventName;
      this.flurryParams = flurryParams;
    }

    IDictionary<string, string> IFlurryEvent.flurryParams() => flurryParams;

    public static IDictionary<string, string> createEmptyParams() => new Dictionary<string, string>();
    /// <summary>
    /// One dictionary is shared by every caller that returns it, so adding to it would change all
    /// of their events.
    /// </summary>
    public static readonly IDictionary<string, string> emptyParamsDoNotMutate = createEmptyParams();
  }
}
