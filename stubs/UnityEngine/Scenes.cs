// Stand-in for Unity's engine: scenes (the active scene, DontDestroyOnLoad's), for running the SDK off-device.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
  public struct Scene {
    internal int m_Handle;
    public bool IsValid() => SceneManager.s_Handles.Contains(m_Handle);
    public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
    public override int GetHashCode() => m_Handle;
  }

  public static class SceneManager {
    internal static readonly HashSet<int> s_Handles = new();
    static int s_Next, s_Active, s_DontDestroy;

    static SceneManager() => reset();
    internal static void reset() {
      s_Handles.Clear();
      s_DontDestroy = 0;
      s_Active = create();
    }
    static int create() { s_Handles.Add(++s_Next); return s_Next; }

    public static Scene GetActiveScene() => new() { m_Handle = s_Active };
    internal static Scene dontDestroyOnLoadScene {
      get {
        if (s_DontDestroy == 0) s_DontDestroy = create();
        return new Scene { m_Handle = s_DontDestroy };
      }
    }
    public static void MoveGameObjectToScene(GameObject go, Scene scene) {
      if (go.transform.parent != null) { Debug.LogError($"{go.name} has a parent: only a root object can change scenes"); return; }
      if (!scene.IsValid()) { Debug.LogError($"{go.name} cannot move to a scene that is not loaded"); return; }
      go.m_Scene = scene;
    }
  }
}
