// Stand-in for Unity's engine: Behaviour, MonoBehaviour and ScriptableObject, for running the SDK off-device.
using System;
using System.Collections;

namespace UnityEngine {
  public class Behaviour : Component {
    [SerializeField] bool m_Enabled = true;
    internal bool m_Live;

    public bool enabled {
      get => m_Enabled;
      set { if (m_Enabled == value) return; m_Enabled = value; if (m_GameObject != null) refreshEnabled(); }
    }
    public bool isActiveAndEnabled => m_Live;

    internal void refreshEnabled() {
      bool want = m_Enabled && m_Awoken && !m_Dying && !m_Destroyed && m_GameObject.m_HierActive;
      if (want == m_Live) return;
      m_Live = want;
      if (want) { onEnabled(); Messages.send(this, "OnEnable"); }
      else { Messages.send(this, "OnDisable"); onDisabled(); }
    }
    internal virtual void onEnabled() {}
    internal virtual void onDisabled() {}
  }

  public class MonoBehaviour : Behaviour {
    internal bool m_Started;

    public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.start(this, routine);
    public void StopCoroutine(Coroutine routine) => Coroutines.stop(this, c => ReferenceEquals(c, routine));
    public void StopAllCoroutines() => Coroutines.stop(this, c => true);
  }

  public class ScriptableObject : Object {
    bool m_Dying;

    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type) {
      var so = (ScriptableObject)Activator.CreateInstance(type, true);
      Cloner.fillNulls(so);
      so.created();
      return so;
    }
    internal void created() { Messages.send(this, "Awake"); Messages.send(this, "OnEnable"); }
    internal override void destroyNow() {
      if (m_Dying) return;
      m_Dying = true;
      Messages.send(this, "OnDisable");
      Messages.send(this, "OnDestroy");
      m_Destroyed = true;
    }
  }
}
