/*
 * init takes the area metrics data and an optional user age; optOut is the only other operation.
 */
using Smooth.Slinq;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.data_monetization.area_metrics {
  public interface IAreaMetrics {
    void init(AreaMetricsData data, Option<Age> userAgeOpt);
    void optOut();
  }
}
