/*
 * When the event fires, sets the body type of one assigned Rigidbody2D to the configured value.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventBodyType : CodeEventBodyTypeBase {
    [SerializeField] [NotNull] private Rigidbody2D body;

    protected override void changeBody() => body.bodyType = type;
  }
}
