/*
 * Gives the Android country code as a Future of an optional string, so a lookup can finish without
 * a code.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.ObroVia.Services {
  public interface ITLPGeocoder {
    Future<Option<string>> androidCountryCode { get; }
  }
}
