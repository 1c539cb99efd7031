/*
 * Fires the inherited tag-filtered events when a 2D collision begins. It passes the other object's
 * collider to the base check.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventOnTagCollisionEnter : UnityEventOnTagBase, IMB_OnCollisionEnter2D
  {
    public void OnCollisionEnter2D(Collision2D collision) => triggerEvent(collision.collider);
  }
}
