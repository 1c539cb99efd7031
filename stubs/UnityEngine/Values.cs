// Stand-in for Unity's engine: Color, Rect, Bounds, LayerMask and AnimationCurve, for running the SDK off-device.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine {
  public struct Color : IEquatable<Color> {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) {}

    public static Color white => new(1, 1, 1, 1);
    public static Color black => new(0, 0, 0, 1);
    public static Color clear => new(0, 0, 0, 0);
    public static Color red => new(1, 0, 0, 1);
    public static Color green => new(0, 1, 0, 1);
    public static Color blue => new(0, 0, 1, 1);
    public static Color yellow => new(1, 0.92156863f, 0.015686275f, 1);
    public static Color gray => new(0.5f, 0.5f, 0.5f, 1);

    public static Color Lerp(Color a, Color b, float t) {
      t = Mathf.Clamp01(t);
      return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
    public static Color operator +(Color a, Color b) => new(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
    public static Color operator *(Color a, Color b) => new(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
    public static Color operator *(Color a, float f) => new(a.r * f, a.g * f, a.b * f, a.a * f);
    public static Color operator *(float f, Color a) => a * f;
    public static bool operator ==(Color x, Color y) {
      float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
      return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
    }
    public static bool operator !=(Color x, Color y) => !(x == y);
    public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
    public override bool Equals(object other) => other is Color c && Equals(c);
    public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  public struct Color32 {
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    static byte toByte(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
    public static implicit operator Color32(Color c) => new(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
  }

  public struct Rect {
    float m_XMin, m_YMin, m_Width, m_Height;
    public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) {}

    public float x { get => m_XMin; set => m_XMin = value; }
    public float y { get => m_YMin; set => m_YMin = value; }
    public float width { get => m_Width; set => m_Width = value; }
    public float height { get => m_Height; set => m_Height = value; }
    public Vector2 position { get => new(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
    public Vector2 size { get => new(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
    public Vector2 center {
      get => new(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
      set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
    }
    public float xMin { get => m_XMin; set { float max = xMax; m_XMin = value; m_Width = max - m_XMin; } }
    public float yMin { get => m_YMin; set { float max = yMax; m_YMin = value; m_Height = max - m_YMin; } }
    public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
    public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }
    public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
  }

  public struct Bounds {
    Vector3 m_Center, m_Extents;
    public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
    public Vector3 extents { get => m_Extents; set => m_Extents = value; }
    public Vector3 min => m_Center - m_Extents;
    public Vector3 max => m_Center + m_Extents;
    public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
    public bool Contains(Vector3 point) {
      Vector3 lo = min, hi = max;
      return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }
    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
    public void Encapsulate(Bounds bounds) { Encapsulate(bounds.center - bounds.extents); Encapsulate(bounds.center + bounds.extents); }
    public bool Intersects(Bounds bounds) {
      Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
      return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
    }
  }

  public struct LayerMask {
    int m_Mask;
    public int value { get => m_Mask; set => m_Mask = value; }
    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new() { m_Mask = intVal };
    public static string LayerToName(int layer) => layer >= 0 && layer < EngineHost.layerNames.Length ? EngineHost.layerNames[layer] ?? "" : "";
    public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(EngineHost.layerNames, layerName);
    public static int GetMask(params string[] layerNames) {
      int mask = 0;
      foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
      return mask;
    }
  }

  public struct Keyframe {
    public float time { get; set; }
    public float value { get; set; }
    public float inTangent { get; set; }
    public float outTangent { get; set; }
    public Keyframe(float time, float value) : this(time, value, 0, 0) {}
    public Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve {
    [SerializeField] Keyframe[] m_Keys;
    public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
    public AnimationCurve() : this(new Keyframe[0]) {}

    public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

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
    public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
      new(new Keyframe(timeStart, value, 0, 0), new Keyframe(timeEnd, value, 0, 0));
  }
}
