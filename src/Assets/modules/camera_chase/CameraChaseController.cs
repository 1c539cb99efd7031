/*
 * Computes the camera position for a chase: chase() stores a target, either a Transform followed
 * live or a fixed point, and switches to Chasing. After that, getCameraPos smooth-damps toward the
 * target once per frame. resetChase() then runs a timed linear return from a given start to the
 * player camera position, ending back in None.
 */
using System.Diagnostics.CodeAnalysis;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.modules.camera_chase {
  [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
  [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Local")]
  public class CameraChaseController {
    Either<Transform, Vector3> target;
    float chaseDuration;
    float zoom;

    float resetDuration;
    float resetProgressTime;
    Vector3 resetStartPos;

    Vector3 cameraChaseVelocity;

    public enum ChaseState : byte {
      None, Chasing, Returning
    }

    public ChaseState state { get; private set; } = ChaseState.None;

    public void chase(Either<Transform, Vector3> target, float chaseDuration, float zoom) {
      this.chaseDuration = chaseDuration;
      this.target = target;
      this.zoom = zoom;

      state = ChaseState.Chasing;
    }
    
    public void resetChase(float duration, Vector3 resetStartPos) {
      // A reset is only taken from Chasing, so calls in None or during a return are ignored and
      // cannot restart the return.
      if (state != ChaseState.Chasing) { return; }
      this.resetStartPos = resetStartPos;
      this.resetDuration = duration;
      this.resetProgressTime = 0;
      state = ChaseState.Returning;
      // Clears SmoothDamp's carried velocity so the next chase starts from rest.
      cameraChaseVelocity = Vector3.zero;
    }

    public Vector3 getCameraPos(Vector3 currentCameraPos, Vector3 playerCamPos, float deltaTime) {
      // In None neither branch runs, and Vector3.zero is returned rather than the current
      // position.
      var newPos = Vector3.zero;
      if (state == ChaseState.Chasing) {
        var targetPosition = target.fold(t => t.position, a => a);
        // The target's z is replaced by zoom, so zoom sets the camera depth, e.g. -40 from
        // CameraChaseEvent's default.
        var pos = targetPosition.withZ(zoom);
				newPos = Vector3.SmoothDamp(currentCameraPos, pos, ref cameraChaseVelocity, chaseDuration, float.PositiveInfinity, deltaTime);
      }
      else if (state == ChaseState.Returning) {
        resetProgressTime += deltaTime;
        // Example: duration 0.5 with 0.125 s frames gives progress 0.25, 0.5, 0.75 and 1.0, so the
        // state flips to None on the fourth frame; Lerp clamps, so any overshoot stays at
        // playerCamPos.
        var progress = resetProgressTime / resetDuration;
        newPos = Vector3.Lerp(resetStartPos, playerCamPos, progress);
        if (progress >= 1) {
          state = ChaseState.None;
        }
      }
      return newPos;
    }
  }
}
