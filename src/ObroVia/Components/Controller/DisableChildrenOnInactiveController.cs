/*
 * Shows or hides the direct children of its GameObject as controller connection changes, while the
 * object itself stays active.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.Components.Controller {
    public class DisableChildrenOnInactiveController : MonoBehaviour, IMB_Start {
        public void Start() {
            ControllerIsConnected.isConnected.subscribe(gameObject, setActive);
        }

        void setActive(bool active) {
            // Iterating a Transform visits only direct children, not deeper descendants.
            foreach (Transform child in transform) child.gameObject.SetActive(active);
        }
    }
}
