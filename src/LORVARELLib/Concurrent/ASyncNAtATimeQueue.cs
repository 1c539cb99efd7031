/*
 * Limits how many asynchronous jobs run at once. enqueue returns a future immediately, and the
 * job's argument waits in a FIFO queue until a slot is free.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class ASyncNAtATimeQueue {
    public static ASyncNAtATimeQueue<A, B> a<A, B>(Act<A, Promise<B>> execute, int maxConcurrency) =>
      new ASyncNAtATimeQueue<A, B>(execute, maxConcurrency);
  }

  // Runs at most maxConcurrency jobs at a time; the rest wait in order until a running job completes its promise.
  public class ASyncNAtATimeQueue<A, B> {
    readonly Queue<(A, Promise<B>)> queue = new Queue<(A, Promise<B>)>();
    readonly Act<A, Promise<B>> execute;
    readonly int maxConcurrency;
    public int running { get; private set; }

    public ASyncNAtATimeQueue(Act<A, Promise<B>> execute, int maxConcurrency) {
      this.execute = execute;
      this.maxConcurrency = maxConcurrency;
    }

    public Future<B> enqueue(A a) {
      var future = Future<B>.async(out var promise);
      queue.Enqueue((a, promise));
      runNext();
      return future;
    }

    void runNext() {
      // For example, with maxConcurrency 2 and three enqueues, two jobs start here and the third
      // waits until one of them completes.
      while (running < maxConcurrency && queue.Count > 0) {
        var (a, promise) = queue.Dequeue();
        running++;
        // The listener is attached before execute runs, so a job that completes its promise
        // synchronously still frees its slot and starts the next queued job.
        Future<B>.async(out var jobPromise).onComplete(b => {
          running--;
          promise.complete(b);
          runNext();
        });
        execute(a, jobPromise);
      }
    }
  }
}
