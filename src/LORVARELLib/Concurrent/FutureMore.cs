/*
 * Extensions that react to either side of a future of Either and bridge futures to reactive
 * values, plus a realtime wait that can be yielded repeatedly.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class FutureMore {
    public static void onSuccess<A, B>(this Future<Either<A, B>> f, Act<B> act) =>
      f.onComplete(e => { foreach (var b in e.rightValue) act(b); });

    public static void onFailure<A, B>(this Future<Either<A, B>> f, Act<A> act) =>
      f.onComplete(e => { foreach (var a in e.leftValue) act(a); });

    // A future of the Right value, that never completes on a Left.
    public static Future<B> dropError<A, B>(this Future<Either<A, B>> f) {
      var result = Future<B>.unfulfilled;
      f.onSuccess(b => result.tryComplete(b));
      return result;
    }

    public static IRxVal<Option<A>> toRxVal<A>(this Future<A> f) {
      // Starts with the current value, None while pending, and switches to Some when the future
      // completes.
      var rx = new RxRef<Option<A>>(f.value);
      f.onComplete(a => rx.value = a.some());
      return rx;
    }
  }

  public class WaitForSecondsRealtimeReusable : CustomYieldInstruction {
    readonly float seconds;
    float endAt = -1;

    public WaitForSecondsRealtimeReusable(float seconds) { this.seconds = seconds; }

    // Starts its wait anew each time a coroutine yields it.
    public override bool keepWaiting {
      get {
        // -1 marks that no wait is in progress; for example, with seconds 2, a first check at
        // realtime 10 waits until 12.
        if (endAt < 0) endAt = Time.realtimeSinceStartup + seconds;
        if (Time.realtimeSinceStartup < endAt) return true;
        // Resetting lets the next yield of the same instance start a new wait.
        endAt = -1;
        return false;
      }
    }
  }
}
