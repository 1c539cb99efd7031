/*
 * Plays a one-shot SoundInfo from a component, scaling its volume by a position-based function
 * shared by every instance.
 */
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.module_sounds {
  public class SoundEffectPlayer : MonoBehaviour, IMB_OnEnable {
    public delegate float VolumeFromPosition(Vector3 position);

    /// <summary>
    /// Static and replaceable; the default gives full volume at any position.
    /// </summary>
    public static VolumeFromPosition volumeFromPosition = 
      _ => 1f;

    [SerializeField] SoundInfo soundInfo;
    [SerializeField] bool playOnEnable;

    [UsedImplicitly] public void play() => playAtPosition(transform.position);

    [UsedImplicitly]
    public void playWithVolume(float volume) {
      // Nothing plays when no sound is assigned.
      if (soundInfo) soundInfo.play(volume);
    }

    protected void playAtPosition(Vector3 position) => 
      playWithVolume(volumeFromPosition(position));

    public void OnEnable() {
      if (playOnEnable) play();
    }
  }
}
