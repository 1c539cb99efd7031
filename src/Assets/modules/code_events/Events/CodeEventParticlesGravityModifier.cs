/*
 * Sets the target particle system's gravity modifier multiplier. The main module is a struct
 * handle whose setters write through to the system itself.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventParticlesGravityModifier : CodeEvent {
    [SerializeField] [NotNull] private ParticleSystem target;
    [SerializeField] private float value;

    public override void onEvent() {
      var main = target.main;
      main.gravityModifierMultiplier = value;
    }
  }
}
