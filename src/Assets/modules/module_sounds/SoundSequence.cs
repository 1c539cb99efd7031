/*
 * Plays queued sounds one after another. It polls every frame until the current sound stops, then
 * starts the next one.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.modules.module_sounds {
  public class SoundSequence {
    readonly Queue<SoundInfo> queue = new Queue<SoundInfo>();
    Option<SoundInfo.AudioOperations> current = 
      Option<SoundInfo.AudioOperations>.None;

    void playSequence() {
      if (queue.Count <= 0) return;
      var sound = queue.Dequeue();
      var audio = sound.play();
      current = audio.some();
      ASync.EveryFrame(() => {
        var isPlaying = audio.isPlaying;
        // A throttled play returns an empty handle that reports not playing, so the sequence
        // simply moves on at the next frame.
        if (!isPlaying) {
          current = current.none;
          playSequence();
        } 
        return isPlaying;
      });
    }

    public void play(SoundInfo sound) {
      queue.Enqueue(sound);
      // playSequence will be recursively called from the last playing sound.
      if (current.isNone) playSequence();
    }
  }
}
