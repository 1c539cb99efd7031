/*
 * Small extensions over Unity objects: getting or adding a component, destroying and persisting
 * game objects, and copying vectors and colors with one channel replaced.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class GameObjectExts {
    public static A EnsureComponent<A>(this GameObject go) where A : Component {
      var c = go.GetComponent<A>();
      // Unity's bool test on a component treats destroyed objects as missing, so a destroyed
      // component leads to a new one being added.
      return c ? c : go.AddComponent<A>();
    }

    public static void destroy(this GameObject go) => Object.Destroy(go);
  }

  public static class ComponentExts {
    public static void dontDestroyOnLoad(this Component c) => Object.DontDestroyOnLoad(c.gameObject);
  }

  public static class VectorExts {
    public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
  }

  public static class ColorExts {
    public static Color withAlpha(this Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);
  }
}
