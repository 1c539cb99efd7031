/*
 * Serves as the shared base for the tag-based trigger components. Subclasses pass the collider
 * from a Unity physics callback to triggerEvent, which fires code events and game-object events
 * when the collider's tag matches, by default only once.
 */
using Assets.modules.code_events.Events;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  public abstract class UnityEventOnTagBase : MonoBehaviour
  {
    [TextField(TextFieldType.Tag)]
    public string tag;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEventGameObject[] codeEventsGO = CodeEventGameObject.empty;

    bool triggered;

    protected void triggerEvent(Collider2D collision) {
      if (!enabled) return;
      if (onlyOnce && triggered) return;
      // The tag check runs after the once check, so a collider with a different tag leaves
      // triggered unchanged.
      if (!collision.CompareTag(tag)) return;

      triggered = true;
      codeEvents.invoke();
      codeEventsGO.invoke(collision.gameObject);
    }
  }
}
