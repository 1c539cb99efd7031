/*
 * Groups a list of code events under one component so they fire in order as a single event. The
 * list is marked as required to be non-empty.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EventBlock : CodeEvent {
    [NotNull]
    [CreateDerived]
    [SerializeField][com.beltelor.LORVARELLib.validations.NonEmpty] private CodeEvent[] events = F.emptyArray<CodeEvent>();

    public override void onEvent() => events.invoke();
  }
}
