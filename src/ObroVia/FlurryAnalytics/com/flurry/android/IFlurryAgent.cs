/*
 * Logs Flurry events by name, optionally with string key-value parameters.
 */
using System.Collections.Generic;

namespace com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android {
  public interface IFlurryAgent {
    void logEvent(string eventName);
    void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters);
  }
}
