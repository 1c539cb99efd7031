/*
 * Checks at each physics step whether the attached Rigidbody2D touches any collider on the chosen
 * layers. It fires start, while and end code events and UnityEvents as that state changes. A gap
 * in contact of up to durationInFrames steps still counts as colliding, so short separations do
 * not end the collision and start a new one.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
    [RequireComponent(typeof(Rigidbody2D))]
    public class UnityEventWhileColliding : MonoBehaviour, IMB_Awake, IMB_FixedUpdate   {
        [SerializeField] private LayerMask layerMask;
        [Help(HelpType.Info, "Number of FixedUpdate frames not colliding until collision stops.")]
        [SerializeField] private int durationInFrames;
        [FormerlySerializedAs("startColliding")] [SerializeField] private UnityEvent  startCollidingUnityEvent = null;
        [FormerlySerializedAs("whileColliding")] [SerializeField] private UnityEvent  whileCollidingUnityEvent  = null;
        [FormerlySerializedAs("endColliding")] [SerializeField] private UnityEvent endCollidingUnityEvent   = null;
        [SerializeField] [NotNull] [AdvancedInspector.CreateDerived] private CodeEvent[] startCollidingCodeEvents = CodeEvent.empty;
        [SerializeField] [NotNull] [AdvancedInspector.CreateDerived] private CodeEvent[] whileCollidingCodeEvents = CodeEvent.empty;
        [SerializeField] [NotNull] [AdvancedInspector.CreateDerived] private CodeEvent[] endCollidingCodeEvents = CodeEvent.empty;

        private Rigidbody2D rigidbody2D;
        /// <summary>
        /// prevColliding holds the previous step's state, including the grace window.
        /// framesNotColliding counts the steps since the last real contact.
        /// </summary>
        bool prevColliding;
        int framesNotColliding;

        public void Awake() {
            rigidbody2D = GetComponent<Rigidbody2D>();
            // Starts beyond the grace window, so the first step counts as not colliding unless
            // there is real contact, and no start fires without contact.
            framesNotColliding = durationInFrames + 1;
        }

        public void FixedUpdate() {
            var isColliding = rigidbody2D.IsTouchingLayers((int) layerMask);
            if (isColliding) framesNotColliding = 0;
            else framesNotColliding++;

            // For example, with durationInFrames set to 2, contact followed by steps apart gives
            // counters 1, 2 and 3. The first two of those steps still count as colliding, and the
            // third ends the collision.
            var colliding = isColliding || framesNotColliding <= durationInFrames;
            if(colliding) {
                // Start fires only on the transition into colliding. While events then fire on
                // every colliding step, including the first.
                if(!prevColliding) {
                    startCollidingCodeEvents.invoke();
                    startCollidingUnityEvent?.Invoke();
                }
                whileCollidingCodeEvents.invoke();
                whileCollidingUnityEvent?.Invoke();
            }
            else {
                // End fires once, on the step where the grace window runs out.
                if(prevColliding) {
                    endCollidingCodeEvents.invoke();
                    endCollidingUnityEvent?.Invoke();
                }
            }
            prevColliding = colliding;
        }
    }
}
