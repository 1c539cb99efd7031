/*
 * Bridges a code event to a serialized UnityEvent, so listeners assigned in the inspector run.
 * Nothing happens when the UnityEvent is null.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventToUnityEvent : CodeEvent {
    [SerializeField] private UnityEvent unityEvent;

    public override void onEvent() {
      if(unityEvent != null) unityEvent.Invoke();
    }
  }
}
