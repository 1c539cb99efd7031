using System;
using System.Collections;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class ASync {
    static ASyncHelperBehaviour _behaviour;

    // Runs the coroutines that are not bound to a game object of their own.
    internal static MonoBehaviour behaviour { get {
      if (!_behaviour) {
        var go = new GameObject("ASync Helper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _behaviour = go.AddComponent<ASyncHelperBehaviour>();
      }
      return _behaviour;
    } }

    public static UnityEngine.Coroutine WithDelay(
      float seconds, Action action, MonoBehaviour behaviour = null, TimeScale timeScale = TimeScale.Unity
    ) => (behaviour ? behaviour : ASync.behaviour).StartCoroutine(withDelayEnum(seconds, action, timeScale));

    internal static IEnumerator withDelayEnum(float seconds, Action action, TimeScale timeScale) {
      var end = timeScale.now() + seconds;
      while (timeScale.now() < end) yield return null;
      action();
    }

    public static UnityEngine.Coroutine WithDelayFixedUpdate(GameObject go, float seconds, Action action) =>
      go.EnsureComponent<ASyncHelperBehaviour>().StartCoroutine(withDelayFixedUpdateEnum(seconds, action));

    static IEnumerator withDelayFixedUpdateEnum(float seconds, Action action) {
      var end = Time.fixedTime + seconds;
      while (Time.fixedTime < end) yield return new WaitForFixedUpdate();
      action();
    }

    // A coroutine that stops when disposed.
    public static Coroutine StartCoroutine(IEnumerator enumerator) => new Coroutine(behaviour, enumerator);

    // Calls f every given number of seconds until it returns false or is disposed.
    public static IDisposable EveryXSeconds(float seconds, Fn<bool> f) => StartCoroutine(everyXSecondsEnum(seconds, f));

    static IEnumerator everyXSecondsEnum(float seconds, Fn<bool> f) {
      do yield return new WaitForSeconds(seconds); while (f());
    }

    static readonly System.Collections.Concurrent.ConcurrentQueue<Action> mainThreadQueue =
      new System.Collections.Concurrent.ConcurrentQueue<Action>();

    // Runs the action on the main thread, on the next frame; it may be called from any thread.
    public static void OnMainThread(Action action) => mainThreadQueue.Enqueue(action);

    internal static void runQueued() {
      while (mainThreadQueue.TryDequeue(out var action)) {
        try { action(); }
        catch (Exception e) { Log.d.error("Main thread action failed", e); }
      }
    }

    // Calls f every frame until it returns false.
    public static UnityEngine.Coroutine EveryFrame(Fn<bool> f) => behaviour.StartCoroutine(everyFrameEnum(f));

    // Calls f every frame while the behaviour lives, until it returns false or the result is disposed.
    public static IDisposable EveryFrame(MonoBehaviour behaviour, Fn<bool> f) {
      var coroutine = behaviour.StartCoroutine(everyFrameEnum(f));
      return new Reactive.Subscription(() => { if (behaviour) behaviour.StopCoroutine(coroutine); });
    }

    static IEnumerator everyFrameEnum(Fn<bool> f) {
      do yield return null; while (f());
    }

    static readonly Reactive.Subject<bool> appPause = new Reactive.Subject<bool>();
    static AppPauseListener appPauseListener;

    // true when the app goes to the background, false when it comes back (Unity's OnApplicationPause).
    public static Reactive.IObservable<bool> onAppPause { get {
      if (!appPauseListener) appPauseListener = behaviour.gameObject.AddComponent<AppPauseListener>();
      return appPause;
    } }

    class AppPauseListener : MonoBehaviour {
      void OnApplicationPause(bool paused) => appPause.push(paused);
    }
  }

  class ASyncHelperBehaviour : MonoBehaviour {
    void Update() => ASync.runQueued();
  }

  public enum TimeScale : byte { Unity, UnscaledTime, Realtime }

  public static class TimeScaleExts {
    public static float now(this TimeScale timeScale) {
      switch (timeScale) {
        case TimeScale.Unity: return Time.time;
        case TimeScale.UnscaledTime: return Time.unscaledTime;
        case TimeScale.Realtime: return Time.realtimeSinceStartup;
        default: throw new ArgumentOutOfRangeException(nameof(timeScale), timeScale, null);
      }
    }
  }
}
