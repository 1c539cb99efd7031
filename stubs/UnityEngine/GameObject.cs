// Stand-in for Unity's engine: GameObject and Component, for running the SDK off-device.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public sealed class GameObject : Object {
    internal readonly List<Component> m_Components = new();
    internal Transform m_Transform;
    internal bool m_ActiveSelf = true, m_HierActive, m_Dying;
    internal int m_Layer;
    internal string m_Tag = "Untagged";
    internal Scene m_Scene;

    public GameObject() : this("New Game Object") {}
    public GameObject(string name) : this(name, true) {}
    public GameObject(string name, params Type[] components) : this(name, true) { foreach (var t in components) AddComponent(t); }
    internal GameObject(string name, bool live) {
      this.name = name;
      m_Scene = SceneManager.GetActiveScene();
      m_HierActive = live;
      attach(m_Transform = new Transform());
    }

    public Transform transform => m_Transform;
    public bool activeSelf => m_ActiveSelf;
    public bool activeInHierarchy => !m_Dying && !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
    /// <summary>
    /// Any int is stored here; Unity logs an error for a layer outside 0 to 31.
    /// </summary>
    public int layer { get => m_Layer; set => m_Layer = value; }
    /// <summary>
    /// Any string is taken and compared as is, while Unity rejects a tag that is not defined in the
    /// project.
    /// </summary>
    public string tag { get => m_Tag; set => m_Tag = value; }
    public bool CompareTag(string tag) => m_Tag == tag;
    public Scene scene => m_Transform.root.m_GameObject.m_Scene;

    public void SetActive(bool value) {
      if (m_ActiveSelf == value) return;
      m_ActiveSelf = value;
      refresh();
    }

    // Brings components in line with activeInHierarchy: Awake/OnEnable on activation, OnDisable (and coroutine stop) on deactivation.
    internal void refresh() {
      bool now = activeInHierarchy;
      if (now == m_HierActive) return;
      m_HierActive = now;
      foreach (var c in m_Components.ToArray()) c.refreshState();
      foreach (var child in m_Transform.m_Children.ToArray()) child.m_GameObject.refresh();
    }

    internal void attach(Component c) {
      c.m_GameObject = this;
      m_Components.Add(c);
      EngineHost.components.Add(c);
    }

    internal RectTransform makeRect() {
      if (m_Transform is RectTransform existing) return existing;
      var old = m_Transform;
      var r = new RectTransform { m_GameObject = this, m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation,
        m_LocalScale = old.m_LocalScale, m_Parent = old.m_Parent, m_Children = old.m_Children };
      if (r.m_Parent != null) r.m_Parent.m_Children[r.m_Parent.m_Children.IndexOf(old)] = r;
      foreach (var child in r.m_Children) child.m_Parent = r;
      m_Components[m_Components.IndexOf(old)] = r;
      EngineHost.components.Add(r);
      old.m_Destroyed = true;
      return (RectTransform)(m_Transform = r);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType) {
      if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
        Debug.LogError($"AddComponent asking for invalid type '{componentType}'", this);
        return null;
      }
      if (typeof(Transform).IsAssignableFrom(componentType)) return componentType == typeof(RectTransform) ? makeRect() : m_Transform;
      foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
        if (!r.type.IsAbstract && GetComponent(r.type) == null) AddComponent(r.type);
      var c = (Component)Activator.CreateInstance(componentType, true);
      Cloner.fillNulls(c);
      attach(c);
      if (m_HierActive) c.refreshState();
      return c;
    }

    public Component GetComponent(Type type) {
      foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
      return null;
    }
    public T GetComponent<T>() {
      foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
      return default;
    }
    public T[] GetComponents<T>() {
      var list = new List<T>();
      foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) list.Add(t);
      return list.ToArray();
    }
    public T GetComponentInChildren<T>(bool includeInactive = false) {
      var list = new List<T>();
      collect(this, includeInactive, list, true);
      return list.Count > 0 ? list[0] : default;
    }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      var list = new List<T>();
      collect(this, includeInactive, list, false);
      return list.ToArray();
    }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
      results.Clear();
      collect(this, includeInactive, results, false);
    }
    static bool collect<T>(GameObject go, bool includeInactive, List<T> into, bool firstOnly) {
      if (!includeInactive && !go.activeInHierarchy) return false;
      foreach (var c in go.m_Components)
        if (!c.m_Destroyed && c is T t) { into.Add(t); if (firstOnly) return true; }
      foreach (var child in go.m_Transform.m_Children)
        if (collect(child.m_GameObject, includeInactive, into, firstOnly) && firstOnly) return true;
      return false;
    }
    public T GetComponentInParent<T>(bool includeInactive = false) {
      for (var t = m_Transform; t != null; t = t.m_Parent) {
        if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
        var c = t.m_GameObject.GetComponent<T>();
        if (c != null) return c;
      }
      return default;
    }

    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
      bool received = false;
      if (activeInHierarchy)
        foreach (var c in m_Components.ToArray())
          if (c is MonoBehaviour && !c.m_Destroyed) received |= Messages.send(c, methodName, value, true);
      if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError($"No method {methodName} on {name} to take the message.", this);
    }

    internal override void destroyNow() {
      if (m_Dying) return;
      m_Dying = true;
      refresh();
      destroyTree(this);
      if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
    }
    static void destroyTree(GameObject go) {
      go.m_Dying = true;
      foreach (var c in go.m_Components.ToArray()) if (!c.m_Destroyed && c.m_Awoken) Messages.send(c, "OnDestroy");
      foreach (var child in go.m_Transform.m_Children.ToArray()) destroyTree(child.m_GameObject);
      foreach (var c in go.m_Components) {
        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        c.m_Destroyed = true;
      }
      go.m_Destroyed = true;
    }
  }

  public class Component : Object {
    internal GameObject m_GameObject;
    internal bool m_Awoken, m_Dying;

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject?.m_Transform;
    internal override string getName() => m_GameObject != null ? m_GameObject.name : base.getName();
    internal override void setName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.setName(value); }
    public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
    public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

    internal void refreshState() {
      if (m_Destroyed) return;
      if (m_GameObject.m_HierActive && !m_Awoken) { m_Awoken = true; Messages.send(this, "Awake"); }
      if (this is Behaviour b) b.refreshEnabled();
      if (!m_GameObject.m_HierActive && this is MonoBehaviour mb) mb.StopAllCoroutines();
    }

    internal override void destroyNow() {
      if (this is Transform) { Debug.LogError($"The transform of {name} can't be destroyed on its own.", this); return; }
      if (m_Dying) return;
      m_Dying = true;
      if (this is Behaviour b) b.refreshEnabled();
      if (this is MonoBehaviour mb) mb.StopAllCoroutines();
      if (m_Awoken) Messages.send(this, "OnDestroy");
      m_GameObject.m_Components.Remove(this);
      m_Destroyed = true;
    }
  }
}
