/*
 * Fires code events, game-object events and a UnityEvent when a collider with the chosen tag
 * enters this object's 2D trigger, by default only on the first match. It holds its own fields and
 * does not inherit from the tag base class.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  [AdvancedInspector(hidePrefab: true)]
  public class UnityEventOnTriggerTag : MonoBehaviour
  {
    [TextField(TextFieldType.Tag)]
    [SerializeField] string tag;
    [FormerlySerializedAs("onTrigger")]
    [SerializeField] UnityEvent unityEvent;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;

    private bool triggered;

    [UsedImplicitly]
    internal void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      // Returns if neither the UnityEvent nor the code events are set, even when game-object
      // events exist.
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;
      // The tag is checked last, so an entry with another tag neither fires nor marks the
      // component as triggered.
      if (!collision.CompareTag(tag)) return;

      triggered = true;
      codeEvents.invoke();
      codeEventCollision.invoke(collision.gameObject);
      unityEvent?.Invoke();
    }
  }
}
