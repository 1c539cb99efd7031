/*
 * On each event, draws a new delay between the two bounds and then invokes all child code events
 * on the chosen time scale.
 */
using com.beltelor.LORVARELLib.Concurrent;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventRandomDelayed : CodeEvent {
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = empty;
    [SerializeField] float delaySecondsFrom = 0;
    [SerializeField] float delaySecondsTo = 0;
    [SerializeField] TimeScale timeScale = TimeScale.Unity;
    [SerializeField, Help(HelpType.Info, "If not set, executes events after delay even if this object gets destroyed in the meantime.")]
    bool runOnSelf = true;

    public override void onEvent() {
      // The float overload of Random.Range includes both bounds, so the default 0 and 0 give a
      // zero delay. Nothing is scheduled when codeEvents is not set.
      if (codeEvents.isSet()) ASync.WithDelay(Random.Range(delaySecondsFrom, delaySecondsTo), () => codeEvents.invoke(), runOnSelf ? this : null, timeScale);
    }
  }
}
