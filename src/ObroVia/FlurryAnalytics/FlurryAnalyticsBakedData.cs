/*
 * Holds an API key as an immutable value, set once through the constructor.
 */
using com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.FlurryAnalytics {
  [UsedImplicitly]
  public class FlurryAnalyticsBakedData {
    public readonly string apiKey;

    public FlurryAnalyticsBakedData(string apiKey) {
      this.apiKey = apiKey;
    }
  }
}
