/*
 * Data monetization contract with two calls: init with an API key, and optOut; nothing here orders
 * them.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Debug = UnityEngine.Debug;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace com.beltelor.ObroVia.data_monetization.huq_industries {
  public interface IHuqIndustries {
    void init(string apiKey);
    void optOut();
  }
}
