using System;
using System.Collections.Concurrent;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // Hands the Java listeners' calls, which come on Java's threads, to Unity's main thread: they run on its next frame.
  static class MainThread {
    static readonly ConcurrentQueue<Action> queue = new();
    static MonoBehaviour runner;

    // Call on the main thread; it starts the per-frame run again once the engine has destroyed the runner.
    public static void start() {
      if (runner) return;
      runner = ASync.behaviour;
      ASync.EveryFrame(runner, () => {
        while (queue.TryDequeue(out var action)) {
          try { action(); }
          catch (Exception e) { Log.d.error("Java listener callback failed", e); }
        }
        return true;
      });
    }

    public static void run(Action action) => queue.Enqueue(action);
  }
}
