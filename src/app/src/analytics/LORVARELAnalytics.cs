using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.FlurryAnalytics;
using com.beltelor.ObroVia.Inneractive.Analytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Crashlytics;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using DateTimeModule = com.beltelor.LORVARELLib.Data.DateTimeModule;

namespace com.beltelor.ObroVia.Analytics {
  public interface LORVARELAnalytics {
    LORVARELAnalyticsReport report(IAnalyticsEvent data);
  }
}
