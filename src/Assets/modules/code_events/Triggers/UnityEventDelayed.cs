/*
 * Runs its code events and then its UnityEvent once a delay has passed after the component is
 * enabled. Each time the component is enabled, another run is scheduled.
 */
using com.beltelor.LORVARELLib.Concurrent;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventDelayed : MonoBehaviour
  {
    [FormerlySerializedAs("afterDelay")]
    [SerializeField] UnityEvent unityEvent;
    [SerializeField] float delaySeconds = 1;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;

    [UsedImplicitly]
    internal void OnEnable() {
      ASync.WithDelayFixedUpdate(gameObject, delaySeconds, run);
    }

    void run() {
      // Code events run before the UnityEvent, and a null UnityEvent is skipped.
      codeEvents.invoke();
      unityEvent?.Invoke();
    }
  }
}
