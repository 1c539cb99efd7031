/*
 * Keeps the number of attached InControl devices in a reactive value and derives from it whether
 * any controller is connected.
 */
using InControl;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace com.beltelor.ObroVia.Components.Controller {
    public static class ControllerIsConnected {
        public static IRxVal<int> devicesCount => _devicesCount;
        static readonly IRxRef<int> _devicesCount = RxRef.a(InputManager.Devices.Count);
        
        /// <summary>
        /// Must stay below _devicesCount, because static initializers run in text order and map
        /// needs the ref to exist already.
        /// </summary>
        public static readonly IRxVal<bool> isConnected = _devicesCount.map(a => a > 0);

        /// <summary>
        /// Each device event re-reads the full device count instead of adjusting it, so the stored
        /// value matches InputManager after any of the three events.
        /// </summary>
        static ControllerIsConnected() {
            InputManager.OnDeviceAttached += _ => _devicesCount.value = InputManager.Devices.Count;
            InputManager.OnDeviceDetached += _ => _devicesCount.value = InputManager.Devices.Count;
            InputManager.OnActiveDeviceChanged += _ => _devicesCount.value = InputManager.Devices.Count;
        }
    }
}
