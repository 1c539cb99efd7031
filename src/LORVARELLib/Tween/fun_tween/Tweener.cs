using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  // A part of an animation that sets its value for a point in its time.
  public interface TweenSequenceElement {
    float duration { get; }
    void setRelativeTimePassed(float timePassed);
  }

  // Tweens a value from start to end over duration and hands it to the target.
  public sealed class Tweener<A> : TweenSequenceElement {
    readonly A start, end;
    readonly Ease ease;
    readonly Fn<A, A, float, A> lerp;
    readonly Act<A> set;

    public float duration { get; }

    public Tweener(A start, A end, Ease ease, float duration, Fn<A, A, float, A> lerp, Act<A> set) {
      this.start = start;
      this.end = end;
      this.ease = ease;
      this.duration = duration;
      this.lerp = lerp;
      this.set = set;
    }

    public void setRelativeTimePassed(float timePassed) =>
      set(lerp(start, end, ease(duration <= 0 ? 1 : Mathf.Clamp01(timePassed / duration))));
  }

  public static class Tweener {
    public static Tweener<Vector3> tweenScale(Transform t, Vector3 start, Vector3 end, Ease ease, float duration) =>
      new Tweener<Vector3>(start, end, ease, duration, Vector3.LerpUnclamped, v => t.localScale = v);
  }
}
