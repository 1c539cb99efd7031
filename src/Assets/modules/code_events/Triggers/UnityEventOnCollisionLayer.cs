/*
 * Fires code events, per-collision game-object events and a UnityEvent when a 2D collision comes
 * from an object whose layer is in the mask. By default this happens only the first time.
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
  public class UnityEventOnCollisionLayer : MonoBehaviour, IMB_OnCollisionEnter2D
  {
    [SerializeField] LayerMask layerMask;
    [FormerlySerializedAs("onCollision")]
    [SerializeField] UnityEvent unityEvent;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvent = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;

    private bool triggered;

    public void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      // Nothing fires if neither the UnityEvent nor the plain code events are set, even when
      // game-object events exist. Such a collision also does not count toward onlyOnce.
      if (unityEvent == null && !codeEvent.isSet()) return;
      if (onlyOnce && triggered) return;
      
      // Turns the layer index into a single-bit mask to test against the LayerMask. For example,
      // layer 8 gives 1 << 8 = 256, which passes only when bit 8 of layerMask.value is set.
      int objectLayerMask = 1 << collision.gameObject.layer;
      if ((objectLayerMask & layerMask.value) == 0) return;

      triggered = true;
      codeEvent.invoke();
      codeEventCollision.invoke(collision.gameObject);
      unityEvent?.Invoke();
    }
  }
}
