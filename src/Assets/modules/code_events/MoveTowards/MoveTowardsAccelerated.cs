/*
 * Moves toward the target with a speed that grows linearly with the time since enabling.
 * MoveTowards never overshoots the target.
 */
using UnityEngine;

namespace Assets.modules.code_events.MoveTowards {
  /// <summary>
  /// Moves to a destination at an increasing speed.
  /// </summary>
  public class MoveTowardsAccelerated : MoveTowardsBase {
    [SerializeField] private float initialSpeed = 0;
    [SerializeField] private float acceleration = 0;

    protected override void run(float deltaTime, float elapsedTime) {
      // For example, an initial speed of 2 and an acceleration of 3 after 1 second give 5 units
      // per second, so 0.1 units in a 0.02-second frame. A negative acceleration can make the
      // speed negative, which moves away.
      var speed = initialSpeed + acceleration * elapsedTime;
      var dist = speed * deltaTime;
      t.position = Vector3.MoveTowards(t.position, target.position, dist);
    }
  }
}
