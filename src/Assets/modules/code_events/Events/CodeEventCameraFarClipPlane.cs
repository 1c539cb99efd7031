/*
 * Overrides or restores the main camera's far clip plane, and does nothing when there is no main
 * camera. A set value replaces the plane after saving the current one. An unset value puts the
 * saved plane back and clears it.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventCameraFarClipPlane : CodeEvent {
    [SerializeField] [NotNull] private UnityOptionFloat cameraFarClip;
    /// <summary>
    /// This field is static, so every instance shares it, and only the first override saves a
    /// value. For example, with a plane of 1000, overrides of 50 and then 20 are later restored to
    /// 1000.
    /// </summary>
    private static Option<float> originalCameraFarClip = Option<float>.None;

    public override void onEvent() {
      var camera = Camera.main;
      if (camera) {
        cameraFarClip.value.voidFold(
          () => {
            foreach (var clipPlane in originalCameraFarClip)
              camera.farClipPlane = clipPlane;
            originalCameraFarClip = Option<float>.None;
          },
          cameraClipOverride => {
            if (originalCameraFarClip.isNone)
              originalCameraFarClip = camera.farClipPlane.some();
            camera.farClipPlane = cameraClipOverride;
          });
      }
    }
  }
}
