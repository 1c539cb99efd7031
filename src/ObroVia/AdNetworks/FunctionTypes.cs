/*
 * Delegate shapes for showing interstitial and rewarded ads: the full variants wrap their outcome
 * in AdShowResult, while the Simple variants return the bare Future or nothing.
 */
using System.Collections.Immutable;
using Smooth.Async;
using Smooth.Collections;
using Smooth.Compare;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>
  /// Callback through which a show function passes each AdEvent it raises.
  /// </summary>
  public delegate void ReportAdEvents(AdEvent evt);
  public delegate AdShowResult<Unit> ShowInterstitialFn(ReportAdEvents report);
  public delegate void ShowInterstitialSimpleFn(ReportAdEvents report);
  public delegate AdShowResult<Future<bool>> ShowRewardedFn();
  public delegate Future<bool> ShowRewardedSimpleFn();
  internal delegate Future<bool> InternalShowIncentivizedFn();
}
