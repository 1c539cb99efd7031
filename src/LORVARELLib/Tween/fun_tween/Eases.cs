using UnityEngine;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  // Maps the linear progress of a tween (0..1) to the progress of its value.
  public delegate float Ease(float p);

  public static class Eases {
    // Overshoots and swings in to the end, as a released spring.
    public static readonly Ease elasticOut = p =>
      p <= 0 ? 0 : p >= 1 ? 1 : Mathf.Pow(2, -10 * p) * Mathf.Sin((p - 0.075f) * 2 * Mathf.PI / 0.3f) + 1;
  }
}
