/*
 * Moves an on-screen cursor with a controller's analog stick and turns a button into pointer
 * events on the UI beneath it. The MonoBehaviour only holds serialized references and forwards
 * Update to its onUpdate event. The nested Init object owns all cursor state and attaches its own
 * handler while the cursor is enabled. The cursor is enabled only when a controller is connected
 * and the caller has set the enabled flag. Its transform is reparented to whichever root canvas is
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.beltelor.ObroVia.Components.MouseCursor {
    public class ControllerMouseCursor : MonoBehaviour, IMB_Update {
        [SerializeField, NotNull] MouseCursorSpeedVariables cursorSpeed;
        [SerializeField, NotNull] RectTransform mouseCursorTransform;
        [SerializeField, NotNull] Canvas canvas;
        
        event Action onUpdate;

        /// <summary>
        /// Does nothing while no handler is attached, which is the case whenever the cursor is
        /// disabled.
        /// </summary>
        public void Update() => onUpdate?.Invoke();
        
        public class Init {
            readonly ControllerMouseCursor backing;
            readonly IRxVal<Canvas> rootCanvas;
            readonly int sortingLayerID;
            readonly float minCursorMovementSpeed;
            readonly float maxCursorMovementSpeed;

            float speedCurveTime;
            float currentCursorMovementSpeed;
            /// <summary>
            /// Starts at the screen centre, computed from the screen size at the moment Init is
            /// constructed.
            /// </summary>
            readonly IRxRef<ScreenPosition> _cursorPosition =
                RxRef.a(new ScreenPosition(new Vector2(Screen.width / 2f, Screen.height / 2f)));
            public IRxVal<ScreenPosition> cursorPosition => _cursorPosition;
            /// <summary>
            /// Reused for every raycast, so a press or release does not allocate a new list.
            /// </summary>
            readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
            /// <summary>
            /// Starts false, so the cursor stays hidden until the caller sets it, even when a
            /// controller is connected.
            /// </summary>
            public readonly IRxRef<bool> enabled = RxRef.a(false);

            public Init(ControllerMouseCursor backing, IRxVal<Canvas> rootCanvas, int sortingLayerID) {
                this.backing = backing;
                this.rootCanvas = rootCanvas;
                this.sortingLayerID = sortingLayerID;

                // worldPositionStays false keeps the cursor's local position, rotation and scale
                // when it moves under a new canvas.
                rootCanvas.subscribe(
                    backing.gameObject,
                    c => backing.mouseCursorTransform.SetParent(c.transform, worldPositionStays: false)
                );

                // The serialized speeds are divided by 20. The defaults 15 and 35 become 0.75 and
                // 1.75, measured in screen heights per second.
                minCursorMovementSpeed = backing.cursorSpeed.minCursorMovementSpeed / 20;
                maxCursorMovementSpeed = backing.cursorSpeed.maxCursorMovementSpeed / 20;
                currentCursorMovementSpeed = minCursorMovementSpeed;

                // The cursor is active only while a controller is connected and enabled is true. A
                // change to either value calls setEnabled again.
                ControllerIsConnected.isConnected
                    .zip(enabled, F.and2)
                    .subscribe(backing.gameObject, setEnabled);
            }

            void setEnabled(bool enabled) {
                // The sorting layer is applied again on every toggle, so the cursor canvas draws
                // in the layer passed to Init.
                backing.canvas.sortingLayerID = sortingLayerID;
                backing.gameObject.SetActive(enabled);

                // Assigning replaces any handler already on the event, so repeated enable calls do
                // not add duplicate onUpdate calls.
                if (enabled) backing.onUpdate = onUpdate;
                else backing.onUpdate -= onUpdate;
            }
            
            void onUpdate() {
                var teamAction = InputController.playerActions.a;
                var playerActions = InputController.playerActions;

                // The stick moves the cursor only while button a and the left trigger are both
                // released.
                if (!teamAction.IsPressed && !playerActions.leftTrigger) {
                    // Calculate cursor position
                    var horizontal = playerActions.horizontal.Value;
                    var vertical = playerActions.vertical.Value;

                    // Any non-zero axis counts as movement. When both axes are zero, the speed
                    // drops back to the minimum and the curve timer restarts.
                    if (!Mathf.Approximately(horizontal, 0) || !Mathf.Approximately(vertical, 0)) {
                        // Unscaled time keeps the cursor moving even when Time.timeScale is 0.
                        speedCurveTime += Time.unscaledDeltaTime;
                        var cursorPosition = _cursorPosition.value.position;

                        // The result equals Screen.height * speed * frame time, which is the step
                        // for this frame. Example: height 1080, speed 0.75 and a 0.016 s frame
                        // give about 13 pixels at full stick deflection.
                        var changePerSecond = Screen.height / (1f / currentCursorMovementSpeed) * Time.unscaledDeltaTime;
                        // Clamped to pixel coordinates inside the screen, from 0 to width - 1.
                        cursorPosition.x = Mathf.Clamp(
                            cursorPosition.x + changePerSecond * horizontal,
                            0, Screen.width - 1
                        );
                        cursorPosition.y = Mathf.Clamp(
                            cursorPosition.y + changePerSecond * vertical,
                            0, Screen.height - 1
                        );
                        _cursorPosition.value = new ScreenPosition(cursorPosition);

                        Vector2 localPos;
                        // Converts the screen point into the root canvas's local space using that
                        // canvas's world camera, so the cursor image sits over the tracked screen
                        // position.
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(
                            (RectTransform) rootCanvas.value.transform, cursorPosition, rootCanvas.value.worldCamera,
                            out localPos
                        );
                        backing.mouseCursorTransform.localPosition = localPos;

                        // The curve's value for the time the stick has been held picks a point
                        // between the minimum and maximum speeds. The new speed only affects the
                        // next frame's step. With the default ease-in-out curve, top speed is
                        // reached after one second of holding.
                        currentCursorMovementSpeed = Mathf.SmoothStep(
                            minCursorMovementSpeed, maxCursorMovementSpeed,
                            backing.cursorSpeed.animCurve.Evaluate(speedCurveTime)
                        );
                    }
                    else {
                        currentCursorMovementSpeed = minCursorMovementSpeed;
                        speedCurveTime = 0;
                    }
                }

                // Handle UI input

                if (teamAction.WasPressed || teamAction.WasReleased) {
                    // Pointer events fire only on the frame the button changes state, using the
                    // cursor's current position as a left-button pointer.
                    var eventData = new PointerEventData(EventSystem.current) {
                        position = _cursorPosition.value.position,
                        button = PointerEventData.InputButton.Left
                    };
                    // Fills the reused raycastResults list with every UI hit at the cursor
                    // position.
                    EventSystem.current.RaycastAll(eventData, raycastResults);

                    if (raycastResults.Any()) {
                        // Only the first entry of the event system's sorted hit list receives
                        // events.
                        var gameObject = raycastResults.First().gameObject;

                        if (teamAction.WasPressed) {
                            // ExecuteHierarchy walks up from the hit object to the first ancestor
                            // that handles the event.
                            ExecuteEvents.ExecuteHierarchy(gameObject, eventData, ExecuteEvents.pointerDownHandler);
                        }

                        if (teamAction.WasReleased) {
                            // On release, pointer-up is sent before click, and both go to the
                            // object under the cursor at that moment.
                            ExecuteEvents.ExecuteHierarchy(gameObject, eventData, ExecuteEvents.pointerUpHandler);
                            ExecuteEvents.ExecuteHierarchy(gameObject, eventData, ExecuteEvents.pointerClickHandler);
                        }
                    }
                }
            }
        }
    }
}
