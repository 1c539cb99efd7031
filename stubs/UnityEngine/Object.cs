// Stand-in for Unity's engine: the object model (Object, destruction, Instantiate), for running the SDK off-device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
  /// <summary>
  /// Space has only Self here, and its value is 0; Unity's Space also has World, and there World is
  /// 0 and Self is 1.
  /// </summary>
  public enum Space { Self }
  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

  public class Object {
    static int s_NextId;
    readonly int m_InstanceID = ++s_NextId;
    string m_Name = "";
    internal bool m_Destroyed;

    public Object() { EngineHost.objects.Add(this); }

    public string name { get => getName(); set => setName(value); }
    internal virtual string getName() => m_Name;
    internal virtual void setName(string value) => m_Name = value ?? "";

    public int GetInstanceID() => m_InstanceID;
    public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";
    public override int GetHashCode() => m_InstanceID;
    public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_Destroyed);

    static bool isNull(Object o) => (object)o == null || o.m_Destroyed;
    public static bool operator ==(Object a, Object b) => isNull(a) || isNull(b) ? isNull(a) && isNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !isNull(o);

    public static void Destroy(Object obj, float t = 0) {
      if (!isNull(obj)) EngineHost.pendingDestroys.Add((obj, Time.now + t));
    }
    public static void DestroyImmediate(Object obj) { if (!isNull(obj)) obj.destroyNow(); }
    internal virtual void destroyNow() => m_Destroyed = true;

    public static void DontDestroyOnLoad(Object target) {
      var go = target as GameObject ?? (target as Component)?.gameObject;
      if (isNull(go)) return;
      if (go.transform.parent != null) { Debug.LogWarning($"DontDestroyOnLoad: {go.name} has a parent, so it stays with its scene."); return; }
      go.m_Scene = SceneManagement.SceneManager.dontDestroyOnLoadScene;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      (T)Cloner.clone(original, t => { t.position = position; t.rotation = rotation; });
    public static Object Instantiate(Object original) => Cloner.clone(original, null);

    /// <summary>
    /// Objects that are not components, including GameObjects, are returned here even when inactive
    /// or when they are assets, whereas Unity returns no assets and no inactive GameObjects.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.objects.OfType<T>()
      .Where(o => !o.m_Destroyed && (o is not Component c || c.gameObject.activeInHierarchy)).ToArray();
  }

  // Copies Unity-serialized state from originals to fresh instances, remapping references inside the cloned hierarchy.
  static class Cloner {
    static readonly object Skip = new object();
    static readonly Dictionary<Type, FieldInfo[]> s_Fields = new();

    internal static Object clone(Object original, Action<Transform> place) {
      if (!original) throw new ArgumentException("Instantiate: the original is null or destroyed.");
      var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
      var rootSrc = original as GameObject ?? (original as Component)?.gameObject;
      if (rootSrc == null) {
        var copy = (Object)Activator.CreateInstance(original.GetType(), true);
        map[original] = copy;
        copyFields(original, copy, map);
        copy.name = original.name + "(Clone)";
        if (copy is ScriptableObject so) so.created();
        return copy;
      }
      var pairs = new List<(Object, Object)>();
      var root = cloneTree(rootSrc, null, map, pairs);
      foreach (var (src, dst) in pairs) copyFields(src, dst, map);
      root.name = rootSrc.name + "(Clone)";
      root.m_Scene = SceneManagement.SceneManager.GetActiveScene();
      if (rootSrc.transform.parent != null) { root.transform.position = rootSrc.transform.position; root.transform.rotation = rootSrc.transform.rotation; }
      place?.Invoke(root.transform);
      root.refresh();
      return map[original];
    }

    static GameObject cloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Object, Object)> pairs) {
      var go = new GameObject(src.name, false) { m_ActiveSelf = src.m_ActiveSelf, m_Layer = src.m_Layer, m_Tag = src.m_Tag };
      map[src] = go;
      foreach (var c in src.m_Components) {
        if (c.m_Destroyed) continue;
        Component copy;
        if (c is Transform) copy = c is RectTransform ? go.makeRect() : go.transform;
        else {
          copy = (Component)Activator.CreateInstance(c.GetType(), true);
          go.attach(copy);
        }
        map[c] = copy;
        pairs.Add((c, copy));
      }
      if (parent != null) go.transform.link(parent);
      foreach (var child in src.transform.m_Children) cloneTree(child.gameObject, go.transform, map, pairs);
      return go;
    }

    static FieldInfo[] fields(Type t) {
      if (s_Fields.TryGetValue(t, out var fs)) return fs;
      var list = new List<FieldInfo>();
      for (var x = t; x != null && x != typeof(object); x = x.BaseType)
        foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) list.Add(f);
      return s_Fields[t] = list.ToArray();
    }

    static void copyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0) {
      foreach (var f in fields(src.GetType())) {
        var v = copyValue(f.GetValue(src), f.FieldType, map, depth);
        if (v != Skip) f.SetValue(dst, v);
      }
    }

    // Unity's serializer never leaves a serialized array, list or serializable class null.
    internal static void fillNulls(object obj, int depth = 0) {
      if (depth > 10) return;
      foreach (var f in fields(obj.GetType())) {
        if (f.GetValue(obj) != null) continue;
        var t = f.FieldType;
        if (t.IsArray && t.GetArrayRank() == 1 && serializableElement(t.GetElementType())) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
        else if (!t.IsValueType && serializableClass(t)) {
          var inst = Activator.CreateInstance(t, true);
          fillNulls(inst, depth + 1);
          f.SetValue(obj, inst);
        }
      }
    }

    static bool serializableClass(Type t) =>
      t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
      && !(t.Namespace ?? "").StartsWith("System");

    static bool serializableElement(Type t) =>
      t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || serializableClass(t);

    static object copyValue(object v, Type type, Dictionary<Object, Object> map, int depth) {
      if (typeof(Object).IsAssignableFrom(type)) return v is Object o && map.TryGetValue(o, out var m) ? m : v;
      if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)) return v;
      if (depth > 10) return Skip;
      if (type.IsValueType) {
        if (v == null) return Skip;
        var copy = RuntimeHelpers.GetObjectValue(v);
        if (type.IsDefined(typeof(SerializableAttribute), false)) copyFields(v, copy, map, depth + 1);
        return copy;
      }
      if (type.IsArray) {
        var et = type.GetElementType();
        if (type.GetArrayRank() != 1 || !serializableElement(et)) return Skip;
        if (v is not Array a) return Array.CreateInstance(et, 0);
        var r = Array.CreateInstance(et, a.Length);
        for (int i = 0; i < a.Length; i++) { var e = copyValue(a.GetValue(i), et, map, depth + 1); r.SetValue(e == Skip ? null : e, i); }
        return r;
      }
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
        var et = type.GetGenericArguments()[0];
        if (!serializableElement(et)) return Skip;
        var r = (IList)Activator.CreateInstance(type);
        if (v is IList l) foreach (var x in l) { var e = copyValue(x, et, map, depth + 1); r.Add(e == Skip ? null : e); }
        return r;
      }
      if (!serializableClass(type)) return Skip;
      // A null field stays null in the clone, whereas Unity's serializer gives it a new instance
      // of the field's class.
      if (v == null) return null;
      // The copy keeps the value's own class when that class is serializable, whereas Unity's
      // serializer rebuilds a field without SerializeReference as its declared type.
      var t = serializableClass(v.GetType()) ? v.GetType() : type;
      object inst;
      try { inst = Activator.CreateInstance(t, true); } catch (MissingMethodException) { inst = RuntimeHelpers.GetUninitializedObject(t); }
      copyFields(v, inst, map, depth + 1);
      return inst;
    }
  }
}
