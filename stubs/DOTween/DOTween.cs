// Stand-in for the DOTween tweening engine: tweens and sequences that run on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
  public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InBack, OutBounce }
  public enum LoopType { Restart, Yoyo, Incremental }

  public abstract class Tween {
    internal float duration;
    internal int loops = 1;
    internal LoopType loopType = LoopType.Restart;
    internal Ease ease = Ease.OutQuad;
    internal bool autoKill = true, isPlaying = true, isComplete;
    internal float position;

    protected Tween() { DOTween.add(this); }

    float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

    // Moves the tween to the given time from its start.
    internal void goTo(float time) {
      position = Math.Min(time, fullDuration);
      isComplete = position >= fullDuration;
      if (duration <= 0) { apply(1); return; }
      var loop = isComplete ? loops - 1 : (int) (position / duration);
      var t = isComplete ? 1 : position / duration - loop;
      if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
      apply(DOTween.evaluate(ease, t));
    }

    internal void step(float deltaTime) {
      goTo(position + deltaTime);
      if (isComplete) {
        isPlaying = false;
        if (autoKill) DOTween.remove(this);
      }
    }

    internal abstract void apply(float progress);
  }

  public class Tweener : Tween {
    readonly Func<Action<float>> startAt;
    Action<float> setter;

    // startAt reads the start value when the tween first runs and gives the setter for a progress.
    internal Tweener(Func<Action<float>> startAt, float duration) {
      this.startAt = startAt;
      this.duration = duration;
    }

    internal override void apply(float progress) {
      if (setter == null) setter = startAt();
      setter(progress);
    }
  }

  public class Sequence : Tween {
    readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();

    internal Sequence() { ease = Ease.Linear; }

    public Sequence Append(Tween t) {
      DOTween.remove(t);
      tweens.Add(new KeyValuePair<float, Tween>(duration, t));
      duration += t.loops < 0 ? 0 : t.duration * t.loops;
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
  }

  class DOTweenComponent : MonoBehaviour {
    void Update() => DOTween.update(Time.deltaTime);
  }

  public static class ShortcutExtensions {
    public static Tweener DOScale(this Transform target, float endValue, float duration) =>
      new Tweener(() => {
        var start = target.localScale;
        var end = new Vector3(endValue, endValue, endValue);
        return p => target.localScale = Vector3.LerpUnclamped(start, end, p);
      }, duration);
  }

  public static class TweenSettingsExtensions {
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
      DOTween.add(t);
      t.goTo(0);
      t.isPlaying = true;
    }
  }
}
