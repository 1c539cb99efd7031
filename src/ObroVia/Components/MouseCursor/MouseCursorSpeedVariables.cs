/*
 * An asset that tunes cursor speed. It holds a curve mapping seconds of held stick to an
 * interpolation factor, plus minimum and maximum speeds that ControllerMouseCursor divides by 20.
 */
using System;
using UnityEngine;

namespace com.beltelor.ObroVia.Components.MouseCursor {
    [Serializable, CreateAssetMenu(menuName = "Mouse Cursor Speed"), AdvancedInspector.AdvancedInspector(true)]
    public class MouseCursorSpeedVariables : ScriptableObject {
        public AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        public float minCursorMovementSpeed = 15;
        public float maxCursorMovementSpeed = 35;
    }
}
