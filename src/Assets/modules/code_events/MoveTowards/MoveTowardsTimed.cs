using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.code_events.MoveTowards {
  /// <summary>
  /// Moves towards destination in a constant time span regardless of the distance.
  /// </summary>
  public class MoveTowardsTimed : MoveTowardsBase, IMB_OnValidate {
    [SerializeField] private float time = 1;

    protected override void run(float deltaTime, float elapsedTime) {
      // Moves by the share of this frame in the time left: with time 1, elapsed 0.5 and delta 0.1
      // it covers a fifth of the gap. Once no time is left the fraction is at least 1, and Lerp
      // clamps it, so the object lands on the target.
      t.position = Vector3.Lerp(t.position, target.position, deltaTime / Mathf.Max(time - elapsedTime, 0));
    }

    public new void OnValidate() {
      base.OnValidate();
      if(time < 0) time = 0;
    }
  }
}
