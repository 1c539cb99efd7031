// Stand-in for Unity's engine: cameras, renderers, particles, canvas and gizmos (no drawing), for running the SDK off-device.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public sealed class Camera : Behaviour {
    [SerializeField] float m_FarClipPlane = 1000f, m_OrthographicSize = 5f;

    public static Camera main => cameras().FirstOrDefault(c => c.CompareTag("MainCamera"));
    public static Camera current { get; internal set; }
    static IEnumerable<Camera> cameras() => EngineHost.components.OfType<Camera>().Where(c => !c.m_Destroyed && c.isActiveAndEnabled);

    public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }

    // The orthographic view: a rectangle centred on the camera, of half-height m_OrthographicSize and the screen's aspect.
    Vector2 halfSize => new(m_OrthographicSize * (Screen.width / (float)Screen.height), m_OrthographicSize);
    /// <summary>
    /// Every camera is treated as orthographic here, looking along world z with no rotation,
    /// whereas Unity uses the camera's projection and rotation.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 position) {
      Vector3 c = transform.position;
      var h = halfSize;
      return new(c.x - h.x + position.x / Screen.width * 2 * h.x, c.y - h.y + position.y / Screen.height * 2 * h.y, c.z + position.z);
    }
    bool sees(Bounds b) {
      Vector3 c = transform.position, bc = b.center, e = b.extents;
      var h = halfSize;
      return Mathf.Abs(bc.x - c.x) <= h.x + Mathf.Abs(e.x) && Mathf.Abs(bc.y - c.y) <= h.y + Mathf.Abs(e.y);
    }

    internal static void render() {
      var renderers = EngineHost.components.OfType<Renderer>().ToArray();
      foreach (var cam in cameras().ToArray()) {
        current = cam;
        foreach (var r in renderers) {
          if (r.m_Destroyed || !r.enabled || !r.gameObject.activeInHierarchy || !cam.sees(r.bounds)) continue;
          foreach (var c in r.gameObject.m_Components.ToArray())
            if (c is MonoBehaviour && !c.m_Destroyed) Messages.send(c, "OnWillRenderObject");
        }
      }
      current = null;
    }
  }

  public class Renderer : Component {
    [SerializeField] bool m_Enabled = true;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    /// <summary>
    /// These bounds are a unit cube scaled by lossyScale that ignores rotation, not the measured
    /// size of the mesh or sprite as in Unity.
    /// </summary>
    public Bounds bounds {
      get { var s = transform.lossyScale; return new(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); }
    }
  }

  public sealed class SpriteRenderer : Renderer {}

  public sealed class ParticleSystem : Component {
    [SerializeField] float m_GravityModifierMultiplier;

    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
    public MainModule main => new(this);

    public struct MainModule {
      readonly ParticleSystem m_System;
      internal MainModule(ParticleSystem system) => m_System = system;
      public float gravityModifierMultiplier { get => m_System.m_GravityModifierMultiplier; set => m_System.m_GravityModifierMultiplier = value; }
    }
  }

  public sealed class Canvas : Behaviour {
    [SerializeField] int m_SortingLayerID, m_SortingOrder;
    [SerializeField] Camera m_Camera;
    public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
    public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
  }

  public static class Gizmos {
    public static void DrawWireCube(Vector3 center, Vector3 size) {}
  }

  public enum TextureFormat { DXT5, PVRTC_RGBA4, ATC_RGBA8, ETC2_RGBA8, ASTC_RGBA_8x8 }
}
