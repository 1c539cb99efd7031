/*
 * Sets the assigned 3D collider's enabled flag to the configured value, which defaults to
 * disabled.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableCollider : CodeEvent {
    public Collider Collider = null;
    public bool Enable = false;
    public override void onEvent() => Collider.enabled = Enable;
  }
}
