/*
 * Fires the nested events when all, or any, of the checked objects still exist, depending on the
 * mode. With an empty object list, All passes and Any fails. Nothing is checked when no nested
 * events are set.
 */
using System.Linq;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventIfObjectsAlive : CodeEvent {
    private enum Mode : byte { All, Any }

    [SerializeField] private Object[] objectsToCheck;
    [SerializeField] private Mode mode = Mode.All;
    [SerializeField] [JetBrains.Annotations.NotNull] private CodeEvent[] codeEvents = CodeEvent.empty;

    public override void onEvent() {
      if (codeEvents.isSet() && check()) codeEvents.invoke();
    }

    private bool check() => mode == Mode.All
      ? objectsToCheck.All(o => o)
      : objectsToCheck.Any(o => o);
  }
}
