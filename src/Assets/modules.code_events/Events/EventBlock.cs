using AdvancedInspector;
using com.beltelor.CalroRa.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EventBlock : CodeEvent {
    [NotNull]
    [CreateDerived]
    [SerializeField][com.beltelor.CalroRa.validations.NonEmpty] private CodeEvent[] events = F.emptyArray<CodeEvent>();

    public override void onEvent() => events.invoke();
  }
}
