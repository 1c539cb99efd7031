/*
 * Byte enum distinguishing the two kinds of fallback ad; Interstitial is 0 and Banner is 1.
 */
using Smooth.Dispose;
using Smooth.Pools;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds {
  public enum FallbackAdType : byte { Interstitial, Banner }
}
