/*
 * Counts 2D collisions from objects on the masked layers. On the collision that brings the counter
 * to zero, it fires code events, game-object events and a UnityEvent once, and it ignores every
 * collision after that.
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
  public class UnityEventOnCollisionLayerWithCounter : MonoBehaviour, IMB_OnCollisionEnter2D
  {
    [SerializeField] LayerMask layerMask;
    [FormerlySerializedAs("onCollision")]
    [SerializeField] UnityEvent unityEvent;
    /// <summary>
    /// Sets how many matching collisions are needed, and the default of 1 fires on the first match.
    /// A starting value of zero or below goes negative on the first decrement, so the equality
    /// check below does not match.
    /// </summary>
    [SerializeField] int counter = 1;

    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived]
    CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;

    private bool triggered;

    public void OnCollisionEnter2D(Collision2D collision) {
      if (!enabled) return;
      // Returns early when neither the UnityEvent nor the code events are set, and the counter is
      // not touched in that case.
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (triggered) return;

      int objectLayerMask = 1 << collision.gameObject.layer;
      if ((objectLayerMask & layerMask.value) == 0) return;

      // The counter drops only for matching layers. With counter 3, the third matching collision
      // fires and sets triggered, so later collisions return early.
      counter--;
      if (counter == 0) {
        triggered = true;
        codeEvents.invoke();
        codeEventCollision.invoke(collision.gameObject);
        unityEvent?.Invoke();
      }
    }
  }
}
