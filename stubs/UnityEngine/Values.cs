// Stand-in for Unity's engine: Color, Rect, Bounds, LayerMask and AnimationCurve, for running the SDK off-device.
using System;
using System.Linq;

namespace UnityEngine {
  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color white => new(1, 1, 1, 1);
    public static Color green => new(0, 1, 0, 1);
  }

  public struct Rect {
    readonly float x, y, width;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public float height { get; }
    public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
  }

  public struct Bounds {
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    public Vector3 center { get; }
    public Vector3 extents { get; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public bool Contains(Vector3 point) {
      Vector3 lo = min, hi = max;
      return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }
  }

  public struct LayerMask {
    int m_Mask;
    public int value => m_Mask;
    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new() { m_Mask = intVal };
  }

  public struct Keyframe {
    public float time { get; }
    public float value { get; }
    public float inTangent { get; }
    public float outTangent { get; }
    public Keyframe(float time, float value) : this(time, value, 0, 0) {}
    public Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve {
    [SerializeField] Keyframe[] m_Keys;
    public AnimationCurve(params Keyframe[] keys) => m_Keys = keys.OrderBy(k => k.time).ToArray();
    public AnimationCurve() : this(new Keyframe[0]) {}

    // Cubic Hermite between neighbouring keys, clamped outside them; an infinite tangent holds the left key (stepped).
    public float Evaluate(float time) {
      var k = m_Keys;
      if (k.Length == 0) return 0;
      if (time <= k[0].time) return k[0].value;
      if (time >= k[^1].time) return k[^1].value;
      int i = 0;
      while (time >= k[i + 1].time) i++;
      Keyframe a = k[i], b = k[i + 1];
      if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
      float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
      return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt
        + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
    }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
      timeStart == timeEnd ? new(new Keyframe(timeStart, valueStart))
        : new(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      if (timeStart == timeEnd) return new(new Keyframe(timeStart, valueStart));
      float t = (valueEnd - valueStart) / (timeEnd - timeStart);
      return new(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
    }
  }
}
