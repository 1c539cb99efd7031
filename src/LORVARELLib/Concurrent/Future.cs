/*
 * Callback-based futures: Future<A> is both the readable future and its Promise, so the same
 * object goes to producers and consumers. A value is set at most once. Listeners registered before
 * that are queued and run in registration order on completion; later ones run immediately. The
 * Future helpers build on onComplete and tryComplete to combine futures and to add delays and
 * timeouts through an ITimeContext.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  public interface Promise<in A> {
    void complete(A a);
    bool tryComplete(A a);
  }

  // A value that becomes available later, on the engine's main thread.
  public sealed class Future<A> : Promise<A> {
    Option<A> _value = Option<A>.None;
    List<Act<A>> listeners = new List<Act<A>>();

    public static Future<A> async(Act<Promise<A>> body) {
      var f = new Future<A>();
      body(f);
      return f;
    }

    // The body gets the promise to complete and the future it completes.
    public static Future<A> async(Act<Promise<A>, Future<A>> body) {
      var f = new Future<A>();
      body(f, f);
      return f;
    }

    /// <summary>
    /// The out promise is the returned future itself, so the caller can complete it later.
    /// </summary>
    public static Future<A> async(out Promise<A> promise) {
      var f = new Future<A>();
      promise = f;
      return f;
    }

    public static Future<A> unfulfilled => new Future<A>();
    public static Future<A> successful(A a) => Future.successful(a);

    public Option<A> value => _value;
    public bool isCompleted => _value.isSome;

    public void complete(A a) {
      // Unlike tryComplete, completing a second time is an error.
      if (!tryComplete(a)) throw new InvalidOperationException($"Future is already completed with {_value}");
    }

    public bool tryComplete(A a) {
      if (isCompleted) return false;
      _value = a.some();
      // The list is detached before the listeners run; an onComplete made from inside a listener
      // sees isCompleted and runs at once.
      var ls = listeners;
      listeners = null;
      foreach (var listener in ls) listener(a);
      return true;
    }

    // Runs f once the value is there; at once when it already is.
    public void onComplete(Act<A> f) {
      if (isCompleted) f(_value.get);
      else listeners.Add(f);
    }

    public Future<B> map<B>(Fn<A, B> mapper) {
      var f = new Future<B>();
      onComplete(a => f.complete(mapper(a)));
      return f;
    }

    // Completes with the mapped value when it is Some; never otherwise.
    public Future<B> collect<B>(Fn<A, Option<B>> mapper) {
      var f = new Future<B>();
      // An Option iterates zero or one times, so f completes at most once.
      onComplete(a => { foreach (var b in mapper(a)) f.complete(b); });
      return f;
    }

    public Future<B> flatMap<B>(Fn<A, Future<B>> mapper) {
      var f = new Future<B>();
      // Completes when the inner future from mapper completes, not when this one does.
      onComplete(a => mapper(a).onComplete(b => f.complete(b)));
      return f;
    }

    public override string ToString() => $"Future({_value})";
  }

  public static class Future {
    public static Future<A> successful<A>(A a) {
      var f = Future<A>.unfulfilled;
      f.complete(a);
      return f;
    }

    public static Future<A> unfulfilled<A>() => Future<A>.unfulfilled;
    public static Future<A> a<A>(Act<Promise<A>> body) => Future<A>.async(body);
    public static Future<A> async<A>(out Promise<A> promise) => Future<A>.async(out promise);

    // Completes with the value once the duration has passed.
    public static Future<A> delay<A>(Duration duration, A value, ITimeContext timeContext = null) {
      var f = Future<A>.unfulfilled;
      // A null time context falls back to TimeContext.DEFAULT.
      timeContext.orDefault().after(duration, () => f.complete(value), nameof(delay));
      return f;
    }

    // The first future that succeeds wins; when all fail, their errors are collected.
    public static Future<Either<C, A>> firstOfSuccessfulCollect<B, A, C>(
      IEnumerable<Future<Either<B, A>>> futures, Fn<IEnumerable<B>, C> collect
    ) {
      var result = new Future<Either<C, A>>();
      var all = new List<Future<Either<B, A>>>(futures);
      // Errors are stored by input position, so collect sees them in input order whichever failed
      // first.
      var errors = new B[all.Count];
      var failed = 0;
      for (var i = 0; i < all.Count; i++) {
        var idx = i;
        all[i].onComplete(either => either.voidFold(
          err => {
            errors[idx] = err;
            // tryComplete keeps the first result; with three futures, collect runs only when the
            // third one fails too.
            if (++failed == all.Count) result.tryComplete(new Either<C, A>(collect(errors)));
          },
          a => result.tryComplete(new Either<C, A>(a))
        ));
      }
      // With no futures the loop registers nothing, so the result completes here with collect over
      // an empty array.
      if (all.Count == 0) result.tryComplete(new Either<C, A>(collect(errors)));
      return result;
    }

    // Completes with Left(the timeout) when the future does not complete within it.
    public static Future<Either<TimeoutError, A>> timeout<A>(
      this Future<A> future, Duration timeout, ITimeContext timeContext = null
    ) {
      var result = new Future<Either<TimeoutError, A>>();
      var timer = timeContext.orDefault().after(
        timeout, () => result.tryComplete(new Either<TimeoutError, A>(new TimeoutError(timeout))), "future timeout"
      );
      future.onComplete(a => {
        // Stopping the timer keeps it from firing after a result is in; tryComplete on both sides
        // lets whichever comes first win.
        timer.stop();
        result.tryComplete(new Either<TimeoutError, A>(a));
      });
      return result;
    }
  }

  public struct TimeoutError {
    public readonly Duration timeout;
    public TimeoutError(Duration timeout) { this.timeout = timeout; }
    public override string ToString() => $"Timed out after {timeout}";
  }
}
