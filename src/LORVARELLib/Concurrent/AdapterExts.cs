using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class FutureAdapterExts {
    extension<A>(Future<A>) {
      // The body gets the promise to complete and the future it completes.
      public static Future<A> async(Act<Promise<A>, Future<A>> body) {
        var f = Future<A>.unfulfilled;
        body(f, f);
        return f;
      }
    }

    extension(Future) {
      // Completes with the value once the duration has passed.
      public static Future<A> delay<A>(Duration duration, A value, ITimeContext timeContext = null) {
        var f = Future<A>.unfulfilled;
        timeContext.orDefault().after(duration, () => f.complete(value), nameof(delay));
        return f;
      }
    }
  }

  public static class ASyncAdapterExts {
    static readonly Subject<bool> appPause = new Subject<bool>();
    static AppPauseListener listener;

    extension(ASync) {
      // true when the app goes to the background, false when it comes back (Unity's OnApplicationPause).
      public static Reactive.IObservable<bool> onAppPause { get {
        if (!listener) listener = ASync.behaviour.gameObject.AddComponent<AppPauseListener>();
        return appPause;
      } }
    }

    class AppPauseListener : MonoBehaviour {
      void OnApplicationPause(bool paused) => appPause.push(paused);
    }
  }
}
