/*
 * Implements IFlurryAgent with methods that discard every event and its parameters. The
 * constructor is private, so callers obtain the agent through the static instance field.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android {
  public class NoOpFlurryAgent : IFlurryAgent {
    private NoOpFlurryAgent() {}

    public void logEvent(string eventName) {}
    public void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters) {}

    public static IFlurryAgent instance = new NoOpFlurryAgent();
  }
}
