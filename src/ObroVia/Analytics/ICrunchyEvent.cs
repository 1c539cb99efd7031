/*
 * Analytics event that additionally carries a CrunchyData payload through its crunchy property.
 */
using UnityEngine;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public interface ICrunchyEvent : IAnalyticsEvent {
    CrunchyData crunchy { get; }
  }
}
