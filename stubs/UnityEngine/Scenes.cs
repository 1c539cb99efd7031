// Stand-in for Unity's engine: scenes (the active "Main" scene, DontDestroyOnLoad), for running the SDK off-device.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
  public struct Scene {
    internal int m_Handle;
    public int handle => m_Handle;
    public string name => SceneManager.s_Names.TryGetValue(m_Handle, out var n) ? n : null;
    public bool isLoaded => IsValid();
    public bool IsValid() => SceneManager.s_Names.ContainsKey(m_Handle);
    public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
    public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
    public override int GetHashCode() => m_Handle;
  }

  public static class SceneManager {
    internal static readonly Dictionary<int, string> s_Names = new();
    static int s_Next, s_Active, s_DontDestroy;

    static SceneManager() => reset();
    internal static void reset() {
      s_Names.Clear();
      s_DontDestroy = 0;
      s_Active = CreateScene("Main").m_Handle;
    }

    public static int sceneCount => s_Names.Count - (s_DontDestroy != 0 ? 1 : 0);
    public static Scene GetActiveScene() => new() { m_Handle = s_Active };
    public static Scene CreateScene(string sceneName) {
      s_Names[++s_Next] = sceneName;
      return new Scene { m_Handle = s_Next };
    }
    internal static Scene dontDestroyOnLoadScene {
      get {
        if (s_DontDestroy == 0) { s_DontDestroy = ++s_Next; s_Names[s_DontDestroy] = "DontDestroyOnLoad"; }
        return new Scene { m_Handle = s_DontDestroy };
      }
    }
    public static void MoveGameObjectToScene(GameObject go, Scene scene) {
      if (go.transform.parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
      if (!scene.IsValid()) { Debug.LogError("Scene to move to is invalid"); return; }
      go.m_Scene = scene;
    }
  }
}
