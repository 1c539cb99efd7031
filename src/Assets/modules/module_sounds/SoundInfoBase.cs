/*
 * Base class for sound assets that holds the audio type and default mixer group, and creates a
 * configured AudioSource on a given GameObject.
 */
using UnityEngine;
using UnityEngine.Audio;
using com.beltelor.LORVARELLib.validations;

namespace Assets.modules.module_sounds {
  public abstract class SoundInfoBase : ScriptableObject {
    [SerializeField] AudioType _type = AudioType.Sound;
    [SerializeField] AudioMixerGroup group;

    public AudioType type => _type;

    protected AudioSource internalPlay(
      AudioClip clip, GameObject go, float pitch = 1f, float volume = 1f, 
      bool loop = false, float delay = 0, AudioMixerGroup mixerGroup = null
    ) {
      // Each call adds another source, so several clips can play from one GameObject.
      var audio = go.AddComponent<AudioSource>();
      audio.clip = clip;
      audio.outputAudioMixerGroup = mixerGroup ? mixerGroup : group;
      audio.pitch = pitch;
      audio.loop = loop;
      // Volume is fixed at start from the type's enabled setting, and any later change is up to
      // the caller.
      audio.volume = AudioSettings.audioEnabled(_type).value ? volume : 0f;
      // A delay uses the DSP clock for a precisely timed start, which lets a loop follow an intro
      // clip.
      if (delay > 0) {
        audio.PlayScheduled(UnityEngine.AudioSettings.dspTime + delay);
      } else {
        audio.Play();
      }
      return audio;
    }
  }
}
