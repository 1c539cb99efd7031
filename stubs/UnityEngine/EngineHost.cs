// Stand-in for Unity's engine: the host-driven frame loop and message dispatch, for running the SDK off-device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  // Not Unity API: what a host (a test or a console example) uses to play Unity's part.
  public static class EngineHost {
    public static bool printLogs = true;
    public static readonly List<string> openedUrls = new();
    public static int vibrations;
    // The network as the host lays it out: a request to a host named here goes to the server at that URL instead.
    public static readonly Dictionary<string, string> servers = new();

    internal static readonly List<Object> objects = new();
    internal static readonly List<Component> components = new();
    internal static readonly List<(Object obj, double due)> pendingDestroys = new();
    internal static readonly HashSet<(Collider2D, Collider2D)> touching = new();

    public static void reset() {
      for (int pass = 0; pass < 10 && objects.Any(o => !o.m_Destroyed); pass++) {
        var live = objects.Where(o => !o.m_Destroyed).ToArray();
        foreach (var o in live) if (o is GameObject go && go.transform.parent == null) Object.DestroyImmediate(go);
        foreach (var o in live) if (o is not GameObject && o is not Component) Object.DestroyImmediate(o);
        foreach (var o in live) if (o is GameObject go && !go.m_Destroyed) Object.DestroyImmediate(go);
      }
      foreach (var o in objects) o.m_Destroyed = true;
      objects.Clear();
      components.Clear();
      pendingDestroys.Clear();
      touching.Clear();
      Coroutines.clear();
      WWW.clear();
      SceneManager.reset();
      Time.reset();
      AudioSettings.s_DspTime = 0;
      AudioListener.volume = 1;
      Random.InitState(Random.DefaultSeed);
      PlayerPrefs.s_Store = null;
      Application.reset();
      Screen.reset();
      Camera.current = null;
      EventSystem.current = null;
      openedUrls.Clear();
      vibrations = 0;
      global::Android.Device.reset();
      global::Android.SDKs.Fakes.reset();
      global::Android.Ads.Fakes.reset();
      global::Android.com.sweetpricing.SweetPricing.reset();
      global::OnePF.AppStore.reset();
      global::InControl.InputManager.reset();
    }

    public static void frames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) frame(deltaTime); }

    public static void frame(float deltaTime = 1f / 60f) {
      Time.advance(deltaTime);
      AudioSettings.s_DspTime += deltaTime;
      WWW.poll();
      global::Android.Device.frame();
      global::Android.Ads.Fakes.frame();
      global::InControl.InputManager.update();
      foreach (var mb in behaviours())
        if (mb.m_Live && !mb.m_Started) { mb.m_Started = true; Messages.send(mb, "Start"); }
      while (Time.fixedDeltaTime > 0 && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time) {
        Time.s_FixedTime += Time.fixedDeltaTime;
        Time.s_InFixed = true;
        try { each("FixedUpdate"); Coroutines.fixedPass(); } finally { Time.s_InFixed = false; }
      }
      each("Update");
      Coroutines.updatePass();
      foreach (var s in components.OfType<AudioSource>().ToArray()) s.advance();
      each("LateUpdate");
      Camera.render();
      Coroutines.endOfFramePass();
      for (int pass = 0; pass < 100; pass++) {
        var due = pendingDestroys.Where(p => Time.s_Time >= p.due).ToArray();
        if (due.Length == 0) break;
        pendingDestroys.RemoveAll(p => Time.s_Time >= p.due);
        foreach (var (obj, _) in due) Object.DestroyImmediate(obj);
      }
      objects.RemoveAll(o => o.m_Destroyed);
      components.RemoveAll(c => c.m_Destroyed);
      touching.RemoveWhere(p => !p.Item1 || !p.Item2);
    }

    static MonoBehaviour[] behaviours() => components.OfType<MonoBehaviour>().ToArray();
    static void each(string message) {
      foreach (var mb in behaviours()) if (mb.m_Live && mb.m_Started) Messages.send(mb, message);
    }

    public static void triggerEnter2D(Collider2D a, Collider2D b) {
      touching.Add(pair(a, b));
      physicsMessage(a, "OnTriggerEnter2D", b);
      physicsMessage(b, "OnTriggerEnter2D", a);
    }
    public static void triggerExit2D(Collider2D a, Collider2D b) {
      touching.Remove(pair(a, b));
      physicsMessage(a, "OnTriggerExit2D", b);
      physicsMessage(b, "OnTriggerExit2D", a);
    }
    public static void collisionEnter2D(Collider2D a, Collider2D b) {
      touching.Add(pair(a, b));
      physicsMessage(a, "OnCollisionEnter2D", new Collision2D(b, a));
      physicsMessage(b, "OnCollisionEnter2D", new Collision2D(a, b));
    }
    public static void collisionExit2D(Collider2D a, Collider2D b) {
      touching.Remove(pair(a, b));
      physicsMessage(a, "OnCollisionExit2D", new Collision2D(b, a));
      physicsMessage(b, "OnCollisionExit2D", new Collision2D(a, b));
    }
    static (Collider2D, Collider2D) pair(Collider2D a, Collider2D b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
    static void physicsMessage(Collider2D self, string message, object arg) {
      var go = self.gameObject;
      if (!go.activeInHierarchy) return;
      foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour && !c.m_Destroyed) Messages.send(c, message, arg, true);
    }
    internal static bool touches(Collider2D c, int layerMask) {
      if (!c.isActiveAndEnabled) return false;
      foreach (var (a, b) in touching) {
        var other = ReferenceEquals(a, c) ? b : ReferenceEquals(b, c) ? a : null;
        if (other && other.isActiveAndEnabled && (layerMask & (1 << other.gameObject.layer)) != 0) return true;
      }
      return false;
    }
  }

  // Finds engine messages (Awake, Update, OnTriggerEnter2D...) by name at any visibility; the most-derived declaration wins.
  static class Messages {
    readonly record struct Handler(MethodInfo method, Type parameter);
    static readonly Dictionary<(Type, string), Handler[]> s_Cache = new();

    static Handler[] find(Type type, string name) {
      if (s_Cache.TryGetValue((type, name), out var found)) return found;
      for (var t = type; t != null && found == null; t = t.BaseType) {
        var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
          .Select(m => new Handler(m, m.GetParameters().FirstOrDefault()?.ParameterType)).ToArray();
        if (ms.Length > 0) found = ms;
      }
      return s_Cache[(type, name)] = found;
    }

    internal static bool send(object target, string name, object arg = null, bool withArg = false) {
      var handlers = find(target.GetType(), name);
      if (handlers == null) return false;
      Handler? pick = null;
      if (withArg)
        foreach (var h in handlers)
          if (h.parameter != null && (arg == null ? !h.parameter.IsValueType : h.parameter.IsInstanceOfType(arg))) { pick = h; break; }
      pick ??= handlers.Where(h => h.parameter == null).Cast<Handler?>().FirstOrDefault();
      if (pick == null) return false;
      try {
        var result = pick.Value.method.Invoke(target, BindingFlags.DoNotWrapExceptions, null,
          pick.Value.parameter == null ? null : new[] { arg }, null);
        // Any message whose method returns an IEnumerator is run as a coroutine in this stub,
        // Update included. Unity runs only some messages this way, such as Start and the collision
        // and trigger ones, and reports an error for an Update written as a coroutine.
        if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
      } catch (Exception ex) {
        Debug.LogException(ex, target as Object);
      }
      return true;
    }
  }
}
