/*
 * Exposes a single parameterless initialize call with no result.
 */
using com.beltelor.LORVARELLib.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace com.beltelor.ObroVia.Init {
  public interface IRocqAnalytics {
    void initialize();
  }
}
