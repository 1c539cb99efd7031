/*
 * Sets the assigned 2D collider's enabled flag to the configured value, which defaults to
 * disabled.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableCollider2D : CodeEvent {
    public Collider2D Collider = null;
    public bool Enable = false;
    public override void onEvent() {
      Collider.enabled = Enable;
    }
  }
}
