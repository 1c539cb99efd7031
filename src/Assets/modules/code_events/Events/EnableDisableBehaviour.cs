/*
 * When the event fires, sets the assigned behaviour's enabled flag to the configured value.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableBehaviour : CodeEvent {
    public Behaviour Behaviour;
    public bool Enabled;
    public override void onEvent() => Behaviour.enabled = Enabled;
  }
}
