/*
 * Fires the inherited tag-filtered events when a 2D collision ends. It passes the other object's
 * collider to the base check.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventOnTagCollisionExit : UnityEventOnTagBase, IMB_OnCollisionExit2D
  {
    public void OnCollisionExit2D(Collision2D collision) => triggerEvent(collision.collider);
  }
}
