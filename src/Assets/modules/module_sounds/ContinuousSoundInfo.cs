/*
 * Describes a looping sound with an optional intro clip, and computes its volume from the distance
 * to the main camera.
 */
using AdvancedInspector;
using UnityEngine;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;

namespace Assets.modules.module_sounds {
  [CreateAssetMenu]
  [AdvancedInspector(true)]
  public class ContinuousSoundInfo : SoundInfoBase {
    [SerializeField] AudioClip optionalPreloop;
    [SerializeField] AudioClip loop;
    [SerializeField] float maxDistance = 50;
    [SerializeField] AnimationCurve curve;

    public AudioSource play(GameObject go, float volume) {
      float delay = 0f;
      // The loop is scheduled to start once the intro's length has elapsed. Both sources sit on
      // the same GameObject, and only the loop's source is returned.
      if (optionalPreloop) {
        delay = optionalPreloop.length;
        internalPlay(optionalPreloop, go, volume: volume);
      }
      return internalPlay(loop, go, volume: volume, loop: true, delay: delay);
    }

    public float calculateVolume(Vector3 position) => 
      calculateVolume(position, curve, maxDistance);

    public static float calculateVolume(
      Vector3 position, AnimationCurve curve, float maxDistance
    ) {
      var pos = CameraFinder.mainCameraPos;
      // Casting to Vector2 drops depth, so only x and y distance count. With maxDistance 50, a
      // distance of 25 reads the curve at 0.5, and any result under 0.02 becomes silence.
      var dist = ((Vector2) (pos - position)).magnitude;
      var distPercentage = curve.Evaluate(dist / maxDistance);
      if (distPercentage < 0.02)
        distPercentage = 0;
      return distPercentage;
    }

    static class CameraFinder {
      static Camera camera;
      /// <summary>
      /// Caches Camera.main and looks it up again whenever the cache is unset or its camera was
      /// destroyed. With no camera, the position falls back to the origin.
      /// </summary>
      static Camera mainCamera {
        get {
          if (camera == null) {
            if (Camera.main != null) {
              camera = Camera.main;
            }
          }

          return camera;
        }
      }

      public static Vector3 mainCameraPos =>
        mainCamera ? mainCamera.transform.position : Vector3.zero;
    }
  }
}
