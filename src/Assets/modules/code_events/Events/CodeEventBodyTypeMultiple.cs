/*
 * When the event fires, applies the configured body type to every Rigidbody2D in the array. An
 * empty array changes nothing.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public sealed class CodeEventBodyTypeMultiple : CodeEventBodyTypeBase {
    [SerializeField] [NotNull] private Rigidbody2D[] bodies;

    protected override void changeBody() {
      foreach (var body in bodies) body.bodyType = type;
    }
  }
}
