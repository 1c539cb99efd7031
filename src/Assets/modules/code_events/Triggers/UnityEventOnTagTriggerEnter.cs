/*
 * Fires the inherited tag-filtered events when another 2D collider enters this object's trigger.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventOnTagTriggerEnter : UnityEventOnTagBase, IMB_OnTriggerEnter2D
  {
    public void OnTriggerEnter2D(Collider2D collision) => triggerEvent(collision);
  }
}
