/*
 * Holds a serialized list of code events and fires them in order when runEvents is called, for
 * example from a UnityEvent or a CodeEventRunRunnable.
 */
using UnityEngine;
using UnityEngine.Events;
using JetBrains.Annotations;
using Assets.modules.code_events.Events;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventRunnable : MonoBehaviour {
    [SerializeField] [NotNull] [AdvancedInspector.CreateDerived] private CodeEvent[] codeEvents = CodeEvent.empty;

    public void runEvents() => codeEvents.invoke();
  }
}
