/*
 * Sends each crunchy event as a request built from the shared parameters and reports delivery as a
 * lazily built future, true only when the response text is exactly OK.
 */
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using ILog = com.beltelor.LORVARELLib.Logger.ILog;
// ReSharper disable PossibleNullReferenceException

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsCrunchyReporter : 
    LORVARELAnalyticsPipelineStage<ICrunchyEvent, LazyVal<Future<bool>>>, LORVARELAnalyticsPipelineStage<ICrunchyEvent> 
  {
    readonly CrunchyParams crunchyParams;
    readonly ILog log;

    public LORVARELAnalyticsCrunchyReporter(CrunchyParams crunchyParams, ILog log) {
      this.crunchyParams = crunchyParams; this.log = log;
    }

    public LazyVal<Future<bool>> report(ICrunchyEvent evt) {
      var crunchy = evt.crunchy;
      var request = CrunchyRequest.build(crunchyParams, crunchy);
      // The request goes out right away, not when the lazy value is forced; only turning the
      // response into a future is deferred.
      WWW www = request.send();
      if (log.isDebug()) log.debug($"[{nameof(LORVARELAnalyticsCrunchyReporter)}]: {request}");
      return F.lazy(() => www.toFuture().value.map((Either<Cancelled, Either<WWWError, WWW>> either) => {
        // Collapses cancellation and request error into one option that holds the response only
        // when neither happened.
        var rightValue = either.rightValue.flatMap(either1 => either1.rightValue);
        return rightValue.exists(a => a.text == "OK");
      }));
    }

    /// <summary>
    /// Pipeline form that discards the result; the request is still sent.
    /// </summary>
    void LORVARELAnalyticsPipelineStage<ICrunchyEvent>.report(ICrunchyEvent data) => report(data);
  }
}
