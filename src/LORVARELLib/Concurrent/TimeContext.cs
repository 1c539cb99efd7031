/*
 * Wraps coroutines so they can be stopped, and abstracts time so callers choose scaled or unscaled
 * time. TimeContext runs its timers as coroutines on the shared ASync helper object and measures
 * time with its TimeScale. orDefault substitutes playMode for a null context.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  // A started coroutine that can be stopped.
  public sealed class Coroutine : IDisposable {
    readonly MonoBehaviour behaviour;
    readonly UnityEngine.Coroutine coroutine;

    public Coroutine(MonoBehaviour behaviour, IEnumerator enumerator) {
      this.behaviour = behaviour;
      // The coroutine starts in the constructor; there is no separate start step.
      coroutine = behaviour.StartCoroutine(enumerator);
    }

    /// <summary>
    /// Does nothing once the behaviour is destroyed.
    /// </summary>
    public void stop() { if (behaviour && coroutine != null) behaviour.StopCoroutine(coroutine); }
    public void Dispose() => stop();
  }

  public interface ITimeContext {
    Duration passedSinceStartup { get; }
    // Calls f every duration while it returns true.
    Coroutine every(Duration duration, Fn<bool> f, string name);
    Coroutine after(Duration duration, Action act, string name);
  }

  public class TimeContext : ITimeContext {
    public static readonly TimeContext
      playMode = new TimeContext(TimeScale.Unity),
      unscaledTime = new TimeContext(TimeScale.UnscaledTime);

    public static ITimeContext DEFAULT => playMode;

    readonly TimeScale timeScale;

    public TimeContext(TimeScale timeScale) { this.timeScale = timeScale; }

    public Duration passedSinceStartup => timeScale.now().seconds();

    public Coroutine every(Duration duration, Fn<bool> f, string name) =>
      new Coroutine(ASync.behaviour, everyEnum(duration, f));

    IEnumerator everyEnum(Duration duration, Fn<bool> f) {
      do {
        // The deadline is recomputed each round, so with a 1 s duration f runs 1 s after its
        // previous call returned, and the first call comes only after a full wait.
        var end = timeScale.now() + duration.seconds;
        while (timeScale.now() < end) yield return null;
      } while (f());
    }

    public Coroutine after(Duration duration, Action act, string name) =>
      new Coroutine(ASync.behaviour, ASync.withDelayEnum(duration.seconds, act, timeScale));
  }

  public static class ITimeContextExts {
    public static ITimeContext orDefault(this ITimeContext tc) => tc ?? TimeContext.DEFAULT;
  }
}
