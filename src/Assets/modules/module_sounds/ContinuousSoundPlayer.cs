/*
 * Component front end for one continuous sound at a time: play calls or enabling start it, and it
 * is stopped or faded through the helper it holds.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.module_sounds {
  public class ContinuousSoundPlayer : MonoBehaviour {
    [SerializeField] float defaultPlayVolume = 1;
    [SerializeField] ContinuousSoundInfo soundInfo;
    [SerializeField] bool playOnEnable;

    ContinuousSoundHelper playingAudio;
    bool playInAllScenes;

    public void init(
      ContinuousSoundInfo soundInfo, bool playOnEnable = false, 
      bool playInAllScenes = false
    ) {
      this.soundInfo = soundInfo;
      this.playOnEnable = playOnEnable;
      this.playInAllScenes = playInAllScenes;
      // With playInAllScenes set, this player and every helper it starts both survive scene loads.
      if (playInAllScenes)
        DontDestroyOnLoad(gameObject);
    }

    public void play() { 
      playWithVolume(defaultPlayVolume);
    }

    public void playWithVolume(float volume) => playWithTarget(gameObject, volume); 

    public void playWithTarget(GameObject target, float volume = 1f) {
      // A live helper blocks a second start. Once that helper is destroyed, Unity's bool check is
      // false and play works again.
      if (playingAudio) return;
      playingAudio = ContinuousSoundHelper.playWithVolume(target, soundInfo, volume);
      if (playInAllScenes)
        DontDestroyOnLoad(playingAudio.gameObject);
    }

    /// <summary>
    /// The reference is dropped right away while the helper fades and destroys itself, so a new
    /// play can overlap the fading one.
    /// </summary>
    public void fadeOut() {
      if (playingAudio) {
        playingAudio.fadeOut();
        playingAudio = null;
      }
    }

    public void stop() {
      if (playingAudio) {
        playingAudio.stop();
        playingAudio = null;
      }
    }

    public void OnEnable() {
      if (playOnEnable) {
        play();
      }
    }

    public void setVolume(float volume) {
      if (playingAudio) {
        playingAudio.volumeMultiplier = volume;
      }
    }
  }
}
