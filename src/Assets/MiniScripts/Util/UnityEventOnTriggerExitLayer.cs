/*
 * Forwards each 2D trigger-exit callback to the inherited triggerEvent, passing the collider that
 * left.
 */
using Assets.modules.code_events.Triggers;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  public class UnityEventOnTriggerExitLayer : UnityEventOnTriggerLayerBase, IMB_OnTriggerExit2D {
    public void OnTriggerExit2D(Collider2D collision) => triggerEvent(collision);
  }
}
