// Stand-in for Unity's engine: cameras, renderers, particles, canvas and gizmos (no drawing), for running the SDK off-device.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public sealed class Camera : Behaviour {
    [SerializeField] float m_FarClipPlane = 1000f, m_NearClipPlane = 0.3f, m_OrthographicSize = 5f, m_FieldOfView = 60f;
    [SerializeField] bool m_Orthographic = true;
    float m_Aspect = -1f;

    public static Camera main => cameras().FirstOrDefault(c => c.CompareTag("MainCamera"));
    public static Camera current { get; internal set; }
    public static Camera[] allCameras => cameras().ToArray();
    static IEnumerable<Camera> cameras() => EngineHost.components.OfType<Camera>().Where(c => !c.m_Destroyed && c.isActiveAndEnabled);

    public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
    public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
    public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
    public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
    public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
    public float aspect { get => m_Aspect > 0 ? m_Aspect : Screen.width / (float)Screen.height; set => m_Aspect = value; }

    // The orthographic view: a rectangle centred on the camera, orthographicSize high (half) and orthographicSize * aspect wide (half).
    Vector2 halfSize => new(m_OrthographicSize * aspect, m_OrthographicSize);
    public Vector3 WorldToScreenPoint(Vector3 position) {
      Vector3 c = transform.position;
      var h = halfSize;
      return new((position.x - c.x + h.x) / (2 * h.x) * Screen.width, (position.y - c.y + h.y) / (2 * h.y) * Screen.height, position.z - c.z);
    }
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
      foreach (var r in renderers) r.isVisible = false;
      foreach (var cam in cameras().ToArray()) {
        current = cam;
        foreach (var r in renderers) {
          if (r.m_Destroyed || !r.enabled || !r.gameObject.activeInHierarchy || !cam.sees(r.bounds)) continue;
          r.isVisible = true;
          foreach (var c in r.gameObject.m_Components.ToArray())
            if (c is MonoBehaviour && !c.m_Destroyed) Messages.send(c, "OnWillRenderObject");
        }
      }
      current = null;
    }
  }

  public class Renderer : Component {
    [SerializeField] bool m_Enabled = true;
    [SerializeField] int m_SortingLayerID, m_SortingOrder;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isVisible { get; internal set; }
    public Bounds bounds {
      get { var s = transform.lossyScale; return new(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); }
    }
    public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
    public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
  }

  public sealed class SpriteRenderer : Renderer {
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] Sprite m_Sprite;
    public Color color { get => m_Color; set => m_Color = value; }
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
  }

  public sealed class MeshRenderer : Renderer {}

  public sealed class Sprite : Object {}

  public sealed class ParticleSystem : Component {
    [SerializeField] float m_GravityModifierMultiplier, m_Duration = 5f, m_StartSpeedMultiplier = 5f, m_SimulationSpeed = 1f;
    [SerializeField] bool m_Loop = true;

    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
    public void Clear() {}
    public MainModule main => new(this);

    public struct MainModule {
      readonly ParticleSystem m_System;
      internal MainModule(ParticleSystem system) => m_System = system;
      public float gravityModifierMultiplier { get => m_System.m_GravityModifierMultiplier; set => m_System.m_GravityModifierMultiplier = value; }
      public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
      public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
      public float startSpeedMultiplier { get => m_System.m_StartSpeedMultiplier; set => m_System.m_StartSpeedMultiplier = value; }
      public float simulationSpeed { get => m_System.m_SimulationSpeed; set => m_System.m_SimulationSpeed = value; }
    }
  }

  public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

  public sealed class Canvas : Behaviour {
    [SerializeField] int m_SortingLayerID, m_SortingOrder;
    [SerializeField] Camera m_Camera;
    [SerializeField] RenderMode m_RenderMode;
    public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
    public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
  }

  public static class Gizmos {
    public static Color color { get; set; } = Color.white;
    public static void DrawWireCube(Vector3 center, Vector3 size) {}
  }

  public enum TextureFormat {
    Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
    PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGBA8 = 36, ETC2_RGB = 45, ETC2_RGBA8 = 47,
    ASTC_RGBA_8x8 = 57
  }
}
