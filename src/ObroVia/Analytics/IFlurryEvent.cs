/*
 * Named analytics event that supplies its Flurry parameters as string keys mapped to string
 * values.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public interface IFlurryEvent : INamedAnalyticsEvent {
    IDictionary<string, string> flurryParams();
  }
}
