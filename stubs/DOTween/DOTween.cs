// Stand-in for the DOTween tweening engine: tweens and sequences that run on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
  public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InBack, OutBounce }
  public enum LoopType { Restart, Yoyo }
  public enum RotateMode { Fast, FastBeyond360 }

  public delegate void TweenCallback();

  public abstract class Tween {
    internal float duration, delay, delayLeft;
    internal int loops = 1;
    internal LoopType loopType = LoopType.Restart;
    internal Ease ease = Ease.OutQuad;
    internal bool autoKill = true, isPlaying = true, isComplete, started;
    internal float position;
    internal TweenCallback onStart, onComplete;

    protected Tween() { DOTween.add(this); }

    internal float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

    // Moves the tween to the given time from its start, calling back as it starts and completes.
    internal void goTo(float time) {
      if (!started) { started = true; onStart?.Invoke(); }
      var wasComplete = isComplete;
      position = Math.Min(time, fullDuration);
      isComplete = position >= fullDuration;
      if (duration <= 0) apply(1);
      else {
        var loop = isComplete ? loops - 1 : (int) (position / duration);
        var t = isComplete ? 1 : position / duration - loop;
        if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
        apply(DOTween.evaluate(ease, t));
      }
      if (isComplete && !wasComplete) onComplete?.Invoke();
    }

    internal void step(float deltaTime) {
      if (delayLeft > 0) {
        delayLeft -= deltaTime;
        if (delayLeft > 0) return;
        deltaTime = -delayLeft;
      }
      goTo(position + deltaTime);
      if (isComplete) {
        isPlaying = false;
        if (autoKill) DOTween.remove(this);
      }
    }

    internal abstract void apply(float progress);
  }

  public abstract class Tweener : Tween {
    // Turns a tween to the given value into one from it: the target jumps there and goes back to where it was.
    internal abstract void from();
  }

  // Tweens a value got and set through the target, from where it is when the tween first runs.
  sealed class TweenerCore<T> : Tweener {
    readonly Func<T> getter;
    readonly Action<T> setter;
    readonly Func<T, T, float, T> lerp;
    T start, end;
    bool hasStart;

    internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) {
      this.getter = getter;
      this.setter = setter;
      this.lerp = lerp;
      end = endValue;
      this.duration = duration;
    }

    internal override void apply(float progress) {
      if (!hasStart) { start = getter(); hasStart = true; }
      setter(lerp(start, end, progress));
    }

    internal override void from() {
      start = end;
      end = getter();
      hasStart = true;
      setter(start);
    }
  }

  public class Sequence : Tween {
    readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
    float lastStart;

    internal Sequence() { ease = Ease.Linear; }

    public Sequence Append(Tween t) => insert(duration, t);

    // Starts the tween together with the one appended last.
    public Sequence Join(Tween t) => insert(lastStart, t);

    Sequence insert(float at, Tween t) {
      DOTween.remove(t);
      tweens.Add(new KeyValuePair<float, Tween>(at, t));
      lastStart = at;
      // goTo never reads delayLeft, so a nested tween's delay is ignored here. A nested tween with
      // infinite loops adds nothing to the length and keeps looping inside the sequence. DOTween
      // instead moves the insert time by the delay and sets infinite loops to one.
      duration = Math.Max(duration, at + (t.loops < 0 ? 0 : t.fullDuration));
      return this;
    }

    internal override void apply(float progress) {
      var time = progress * duration;
      foreach (var kv in tweens) if (time >= kv.Key) kv.Value.goTo(time - kv.Key);
    }
  }

  public static class DOTween {
    static readonly List<Tween> tweens = new List<Tween>();
    static DOTweenComponent component;

    public static Sequence Sequence() => new Sequence();

    internal static void add(Tween t) {
      if (!component) {
        var go = new GameObject("[DOTween]");
        UnityEngine.Object.DontDestroyOnLoad(go);
        component = go.AddComponent<DOTweenComponent>();
        tweens.Clear();
      }
      if (!tweens.Contains(t)) tweens.Add(t);
    }

    internal static void remove(Tween t) => tweens.Remove(t);

    internal static void update(float deltaTime) {
      foreach (var t in tweens.ToArray()) if (t.isPlaying) t.step(deltaTime);
    }

    internal static float evaluate(Ease ease, float t) {
      switch (ease) {
        case Ease.InQuad: return t * t;
        case Ease.OutQuad: return -t * (t - 2);
        case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
        case Ease.InBack: return t * t * (2.70158f * t - 1.70158f);
        case Ease.OutBounce:
          if (t < 1 / 2.75f) return 7.5625f * t * t;
          if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
          if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
          return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        default: return t;
      }
    }

    internal static Tweener to<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) =>
      new TweenerCore<T>(getter, setter, endValue, duration, lerp);
  }

  class DOTweenComponent : MonoBehaviour {
    void Update() => DOTween.update(Time.deltaTime);
  }

  public static class ShortcutExtensions {
    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
      target.DOScale(new Vector3(endValue, endValue, endValue), duration);

    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
      DOTween.to(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

    public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
      DOTween.to(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z),
        endValue, duration, Mathf.LerpUnclamped);

    // Fast turns the shortest way; FastBeyond360 goes all the way to the end angles, a full turn for each 360.
    public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
      DOTween.to(() => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, (a, b, p) =>
        mode == RotateMode.FastBeyond360 ? Vector3.LerpUnclamped(a, b, p) : a + (new Vector3(turn(b.x - a.x), turn(b.y - a.y), turn(b.z - a.z))) * p
      );
    static float turn(float degrees) => Mathf.Repeat(degrees + 180, 360) - 180;

    // Shakes the scale out by punch and back, vibrato times, rebounding by elasticity, ending where it started.
    public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
      DOTween.to(() => target.localScale, v => target.localScale = v, punch, duration, (start, p, t) => {
        var wave = Mathf.Sin(t * vibrato * Mathf.PI);
        return start + p * ((wave < 0 ? wave * elasticity : wave) * (1 - t));
      });
  }

  public static class DOTweenModuleUI {
    public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
      DOTween.to(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Mathf.LerpUnclamped);
  }

  public static class TweenSettingsExtensions {
    /// <summary>
    /// These settings apply even after the tween has started, while DOTween ignores SetLoops and
    /// SetDelay once a tween has started. DOTween also turns 0 loops into 1, but here 0 makes
    /// fullDuration zero, so the first step jumps to the end value and completes.
    /// </summary>
    public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
      t.loops = loops;
      t.loopType = loopType;
      return t;
    }

    public static T SetEase<T>(this T t, Ease ease) where T : Tween {
      t.ease = ease;
      return t;
    }

    public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween {
      t.autoKill = autoKill;
      return t;
    }

    public static T SetDelay<T>(this T t, float delay) where T : Tween {
      t.delay = t.delayLeft = delay;
      return t;
    }

    public static T From<T>(this T t) where T : Tweener {
      t.from();
      return t;
    }

    public static T OnStart<T>(this T t, TweenCallback action) where T : Tween {
      t.onStart = action;
      return t;
    }

    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
      t.onComplete = action;
      return t;
    }
  }

  public static class TweenExtensions {
    public static T Pause<T>(this T t) where T : Tween {
      t.isPlaying = false;
      return t;
    }

    public static T Play<T>(this T t) where T : Tween {
      t.isPlaying = true;
      return t;
    }

    public static void Restart(this Tween t) {
      // This puts back a tween that auto-kill removed, so a completed tween plays again. DOTween
      // instead treats a killed tween as invalid and ignores calls on it.
      DOTween.add(t);
      t.started = t.isComplete = false;
      t.delayLeft = t.delay;
      t.position = 0;
      t.apply(DOTween.evaluate(t.ease, 0));
      t.isPlaying = true;
    }
  }
}
