/*
 * Provides two purchase results whose consume call yields an optional error: a shared instance
 * that reports success with no error at once, and a wrapper that runs a supplied function on each
 * consume call.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using System;

namespace com.beltelor.ObroVia.tlpiab {
  public class PurchaseResultNoOp : PurchaseResult {
    public static readonly PurchaseResult instance = new PurchaseResultNoOp();

    /// <summary>
    /// Private, so the shared instance is the only one.
    /// </summary>
    PurchaseResultNoOp() {}

    public Future<Option<ErrorMsg>> consume() => Future.successful(Option<ErrorMsg>.None);
  }

  public class PurchaseResultLambda : PurchaseResult {
    readonly Fn<Future<Option<ErrorMsg>>> _consume;

    public PurchaseResultLambda(Fn<Future<Option<ErrorMsg>>> consume) {
      _consume = consume;
    }

    public Future<Option<ErrorMsg>> consume() => _consume();
  }
}
