/*
 * Events carrying Beltarix string parameters, plus holders exposing immutable lists of Beltarix or
 * Flurry events, so one source can emit several events at once.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.beltarix {
  public interface IBeltarixTDEvent : INamedAnalyticsEvent {
    IDictionary<string, string> beltarixParams { get; }
  }

  public interface IBeltarixTDEvents {
    ImmutableList<IBeltarixTDEvent> beltarixTdEvents { get; }
  }

  public interface IFlurryEvents {
    ImmutableList<IFlurryEvent> flurryEvents { get; }
  }
}
