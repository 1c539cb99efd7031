/*
 * Fires the inherited tag-filtered events when another 2D collider leaves this object's trigger.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventOnTagTriggerExit : UnityEventOnTagBase, IMB_OnTriggerExit2D
  {
    public void OnTriggerExit2D(Collider2D collision) => triggerEvent(collision);
  }
}
