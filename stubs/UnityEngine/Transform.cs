// Stand-in for Unity's engine: the Transform hierarchy (TRS, parenting) and RectTransform, for running the SDK off-device.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class Transform : Component, IEnumerable {
    [SerializeField] internal Vector3 m_LocalPosition;
    [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
    [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
    internal Transform m_Parent;
    internal List<Transform> m_Children = new();

    internal Transform() {}

    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public Vector3 position {
      get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
      set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
    }
    public Quaternion rotation {
      get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
      set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
    public Vector3 forward => rotation * Vector3.forward;

    public Transform parent { get => m_Parent; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

    public void SetParent(Transform parent, bool worldPositionStays) {
      for (var t = parent; t != null; t = t.m_Parent)
        if (ReferenceEquals(t, this)) { Debug.LogError("Cannot parent a Transform to itself or to one of its children.", this); return; }
      attach(parent, worldPositionStays);
      m_GameObject.refresh();
    }
    internal void attach(Transform p, bool stays) {
      Vector3 pos = position, scale = lossyScale;
      Quaternion rot = rotation;
      var scene = m_GameObject.scene;
      m_Parent?.m_Children.Remove(this);
      m_Parent = null;
      if (p != null) link(p); else m_GameObject.m_Scene = scene;
      if (!stays) return;
      position = pos;
      rotation = rot;
      m_LocalScale = p == null ? scale : div(scale, p.lossyScale);
    }
    internal void link(Transform p) { m_Parent = p; p.m_Children.Add(this); }

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
      var q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q; else rotation = q * rotation;
    }

    public Vector3 TransformPoint(Vector3 position) {
      var p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
      return m_Parent == null ? p : m_Parent.TransformPoint(p);
    }
    public Vector3 InverseTransformPoint(Vector3 position) {
      if (m_Parent != null) position = m_Parent.InverseTransformPoint(position);
      return div(Quaternion.Inverse(m_LocalRotation) * (position - m_LocalPosition), m_LocalScale);
    }
    static Vector3 div(Vector3 a, Vector3 b) => new(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
  }

  public sealed class RectTransform : Transform {
    [SerializeField] Vector2 m_SizeDelta = new(100, 100), m_Pivot = new(0.5f, 0.5f);

    internal RectTransform() {}

    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    /// <summary>
    /// With no anchors the size is always sizeDelta, whereas Unity adds the parent's anchored area
    /// and matches this only when the anchors coincide.
    /// </summary>
    public Rect rect => new(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
  }

  public static class RectTransformUtility {
    // An overlay canvas (no camera) has screen pixels as world units; a camera maps the point onto the rectangle's plane.
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      var world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(
        new Vector3(screenPoint.x, screenPoint.y, Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward))
      );
      localPoint = rect.InverseTransformPoint(world);
      // This stub always returns true, whereas Unity returns false when the screen ray does not
      // meet the rectangle's plane.
      return true;
    }
  }
}
