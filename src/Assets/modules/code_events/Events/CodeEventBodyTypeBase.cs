/*
 * Holds the body type to apply and routes onEvent to the subclass's changeBody, which picks the
 * bodies to change.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public abstract class CodeEventBodyTypeBase : CodeEvent {
    [SerializeField] protected RigidbodyType2D type;

    protected abstract void changeBody();
    public override void onEvent() => changeBody();
  }
}
