/*
 * Declares a contract for values that expose an unsigned position through index; nothing here
 * assigns or checks that number.
 */
using Smooth.Pools;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using Debug = UnityEngine.Debug;

namespace com.beltelor.GoogleAnalytics {
  public interface IIndexed {
    uint index { get; }
  }
}
