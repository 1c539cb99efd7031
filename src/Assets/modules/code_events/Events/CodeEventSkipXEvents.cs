/*
 * Ignores the first skipEvents firings and fires the nested events on every later one. With
 * skipEvents set to 1, the first call only counts and the second call fires.
 */
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  internal class CodeEventSkipXEvents : CodeEvent {
    [SerializeField] private int skipEvents = 1;
    [SerializeField] [NotNull] [CreateDerived] private CodeEvent[] codeEvents = CodeEvent.empty;

    /// <summary>
    /// Counts the skipped firings. The counter is not serialized and is never reset, so it lasts
    /// for this component's lifetime.
    /// </summary>
    private int count;

    public override void onEvent() {
      if (count < skipEvents) count++;
      else codeEvents.invoke();
    }
  }
}
