/*
 * Keeps a looping sound on its own GameObject and sets its volume every frame from three inputs:
 * the target's distance to the camera, a caller multiplier, and whether the sound's audio type is
 * enabled. When the target is cleared, destroyed or inactive, LateUpdate fades the volume out and
 * then destroys the helper's GameObject, so stop and fadeOut only need to end the target link.
 * playWithVolume is the entry point that creates the object and calls init.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;

namespace Assets.modules.module_sounds {
  public class ContinuousSoundHelper : MonoBehaviour, IMB_LateUpdate {
    
    [System.NonSerialized] public float volumeMultiplier = 1;
    
    Transform target;
    ContinuousSoundInfo soundInfo;
    AudioSource audio;
    com.beltelor.LORVARELLib.Data.Val<bool> audioEnabled;

    public void init(GameObject go, ContinuousSoundInfo soundInfo, float volumeMultiplier) {
      target = go.transform;
      this.soundInfo = soundInfo;
      this.volumeMultiplier = volumeMultiplier;
      audioEnabled = AudioSettings.audioEnabled(soundInfo.type);
      audio = soundInfo.play(gameObject, calculateVolume());
    }

    /// <summary>
    /// Read every frame, so toggling the setting mutes or restores the sound live.
    /// </summary>
    float settingsVolumeMultiplier => audioEnabled.value ? 1 : 0;

    float calculateVolume() => soundInfo.calculateVolume(target.position) * 
      volumeMultiplier * settingsVolumeMultiplier;

    public void LateUpdate() {
      if (target != null && target.gameObject.activeInHierarchy && audio != null) {
        audio.volume = calculateVolume();
      } else {
        // Destroy only takes effect after the current frame, so the fade step below still runs
        // once.
        if (audio.volume < 0.000001f) {
          Destroy(gameObject);
        }
        // Volume drops by 10 per second of unscaled time, so a full-volume sound fades out in
        // about 0.1 s, even while the game is paused.
        audio.volume = Mathf.MoveTowards(
          audio.volume, 0, Time.unscaledDeltaTime * 10
        );
      }
    }

    public void stop() {
      target = null;
    }

    public void fadeOut(float duration = 0.2f) {
      StartCoroutine(fadeOutEnumerator(duration));
    }

    IEnumerator fadeOutEnumerator(float duration) {
      var initialVolume = volumeMultiplier;
      foreach (var t in new CoroutineInterval(
        duration.seconds(), TimeScale.UnscaledTime
      )) {
        // Only the multiplier is lerped here, and LateUpdate folds it into the actual volume each
        // frame.
        volumeMultiplier = Mathf.Lerp(initialVolume, 0, t.value);
        yield return null;
      }
      volumeMultiplier = 0;
      stop();
    }

    public static ContinuousSoundHelper playWithVolume(
      GameObject target, ContinuousSoundInfo soundInfo, float volume
    ) {
      var new_go = new GameObject("Continuous Sound");
      var helper = new_go.AddComponent<ContinuousSoundHelper>();
      // Music survives scene loads, while other types stay in their scene.
      if (soundInfo.type == AudioType.Music) helper.dontDestroyOnLoad();
      helper.init(target, soundInfo, volume);
      return helper;
    }
  }
}
