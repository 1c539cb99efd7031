/*
 * Forwards the event to a UnityEventRunnable, which fires its own list of code events, so one list
 * can reuse another.
 */
using Assets.modules.code_events.Triggers;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventRunRunnable : CodeEvent {
    [SerializeField] [NotNull] private UnityEventRunnable runnable;

    public override void onEvent() => runnable.runEvents();
  }
}
