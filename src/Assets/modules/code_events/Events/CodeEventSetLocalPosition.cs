/*
 * When the event fires, moves the target transform to the configured position relative to its
 * parent.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventSetLocalPosition : CodeEvent {
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 localPosition;

    public override void onEvent() {
      target.localPosition = localPosition;
    }
  }
}
