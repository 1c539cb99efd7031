/*
 * Single entry point for analytics: report accepts any IAnalyticsEvent and returns a
 * LORVARELAnalyticsReport for that call.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.FlurryAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public interface LORVARELAnalytics {
    LORVARELAnalyticsReport report(IAnalyticsEvent data);
  }
}
