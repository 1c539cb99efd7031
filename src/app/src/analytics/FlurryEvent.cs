using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Crashlytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Tasks;
using com.beltelor.LORVARELLib.Tasks.Retries;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public interface IFlurryEvent : INamedAnalyticsEvent {
    IDictionary<string, string> flurryParams();
  }
}
