/*
 * Fires the nested events only while the checked object exists. Unity's boolean check treats
 * unassigned or destroyed objects as false.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventIfObjectAlive : CodeEvent {
    [SerializeField] private Object objectToCheck;
    [SerializeField] [JetBrains.Annotations.NotNull] private CodeEvent[] codeEvents = CodeEvent.empty;

    public override void onEvent() {
      if(objectToCheck) codeEvents.invoke();
    }
  }
}
