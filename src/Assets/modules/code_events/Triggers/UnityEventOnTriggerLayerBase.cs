using Assets.modules.code_events.Events;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  public abstract class UnityEventOnTriggerLayerBase : MonoBehaviour
  {
    [SerializeField] LayerMask layerMask;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEventGameObject[] codeEventsGO = CodeEventGameObject.empty;

    bool triggered;

    protected void triggerEvent(Collider2D collision) {
      if (!enabled) return;
      if (onlyOnce && triggered) return;
      // Layer n passes when bit 1 << n is set in the mask: layer 8 needs bit value 256.
      if (((1 << collision.gameObject.layer) & layerMask.value) == 0) return;

      // Set on every match, but it only blocks later calls when onlyOnce is on.
      triggered = true;
      codeEvents.invoke();
      codeEventsGO.invoke(collision.gameObject);
    }
  }
}
