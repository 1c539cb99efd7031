/*
 * When the event fires, destroys the assigned GameObject, skipping the call when it is unassigned
 * or already destroyed.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventDestroyGO : CodeEvent {
    [SerializeField] [JetBrains.Annotations.NotNull] private GameObject objectToDestroy;

    public override void onEvent() {
      if (objectToDestroy) Destroy(objectToDestroy);
    }
  }
}
