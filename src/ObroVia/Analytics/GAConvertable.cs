/*
 * Interfaces for named analytics events that convert themselves to Google Analytics hits: a single
 * event, timing or app view, or a sequence of events or timings. Each also carries the
 * IConvertableToGA marker and an event name.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Functional;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Logger;
using Force.DeepCloner;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Analytics {
  public interface IConvertableToGAEvent : IConvertableToGA, INamedAnalyticsEvent {
    GAEvent toGA();
  }

  public interface IConvertableToGATiming : IConvertableToGA, INamedAnalyticsEvent {
    GATiming toGA();
  }

  public interface IConvertableToGAAppView : IConvertableToGA, INamedAnalyticsEvent {
    GAAppView toGA();
  }

  public interface IConvertableToGAEvents : IConvertableToGA, INamedAnalyticsEvent {
    IEnumerable<GAEvent> toGA();
  }

  public interface IConvertableToGATimings : IConvertableToGA, INamedAnalyticsEvent {
    IEnumerable<GATiming> toGA();
  }
}
