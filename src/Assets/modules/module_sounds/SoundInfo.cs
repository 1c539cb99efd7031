/*
 * An asset describing a one-shot sound: a set of clips with random pitch and volume ranges, plus a
 * per-asset limit on how many plays start close together. Each play creates a temporary
 * GameObject, places it according to PlayIn, adds a source through SoundInfoBase.internalPlay and
 * schedules its destruction. The returned AudioOperations lets callers check or stop that source.
 * The extension methods play only when a sound is set.
 */
using System;
using System.Collections.Generic;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using Random = UnityEngine.Random;

namespace Assets.modules.module_sounds {
  [CreateAssetMenu]
  [AdvancedInspector(true)]
  public partial class SoundInfo : SoundInfoBase {
    /// <summary>
    /// Counts recent plays per asset instance ID. The dictionary is shared by all SoundInfo assets,
    /// but each asset has its own key.
    /// </summary>
    static readonly Dictionary<int, int> activeSounds = 
      new Dictionary<int, int>();

    public partial struct PlayIn {
      public readonly OneOf<ActiveScene, AllScenes, Scene> playIn;

      PlayIn(OneOf<ActiveScene, AllScenes, Scene> playIn) {
        this.playIn = playIn;
      }

      public static PlayIn activeScene => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(default(ActiveScene)));
      public static PlayIn allScenes => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(default(AllScenes)));
      public static PlayIn given(Scene scene) => 
        new PlayIn(new OneOf<ActiveScene, AllScenes, Scene>(scene));
    }

    /// <summary>
    /// A handle over a source that may be null or already destroyed. In both cases, as with empty,
    /// Unity's bool check makes isPlaying false and stop a no-op.
    /// </summary>
    public struct AudioOperations {
      readonly AudioSource audio;
      public static AudioOperations a(AudioSource audio) => new AudioOperations(audio);
      public static readonly AudioOperations empty = new AudioOperations(null);
      AudioOperations(AudioSource audio) {
        this.audio = audio;
      }

      public bool isPlaying => audio && audio.isPlaying;

      public void stop() {
        if (audio) audio.Stop();
      }
    }

    [SerializeField, RangeValue(-3f, 3f)] 
    RangeFloat pitchRange = new RangeFloat(1f, 1f);

    [SerializeField, RangeValue(0, 1)] 
    RangeFloat volumeRange = new RangeFloat(1f, 1f);

    [SerializeField, NotNull, NonEmpty, Expandable(true, true)]
    AudioClip[] clips;

    public int maxSimultaneousSounds = 4;
    public float delayBetweenSounds = 0.2f;

    public AudioOperations play() => play(PlayIn.activeScene, 1);

    public void play(float volume = 1) => play(PlayIn.activeScene, volume);
 
    public AudioOperations play(AudioMixerGroup group) => play(
      PlayIn.activeScene, 1, group
    );

    public AudioOperations play(
      PlayIn playIn, float volume = 1, AudioMixerGroup mixerGroup = null
    ) {
      var soundId = GetInstanceID();

      int activeSoundsCount;
      // The count drops after delayBetweenSounds rather than when the clip ends, so the limit caps
      // plays started within that window. With a limit of 4 and a delay of 0.2 s, a fifth call
      // inside 0.2 s gets an empty handle.
      if (!activeSounds.TryGetValue(soundId, out activeSoundsCount) ||
          activeSoundsCount < maxSimultaneousSounds
      ) {
        var go = new GameObject($"Audio - {name}");
        // The active scene needs no step, because new GameObjects are created there.
        playIn.playIn.voidFold(
          activeScene => {},
          allScenes => DontDestroyOnLoad(go),
          scene => SceneManager.MoveGameObjectToScene(go, scene)
        );
        var audio = internalPlay(
          clips.random().get,
          go,
          Random.Range(pitchRange.min, pitchRange.max),
          Random.Range(volumeRange.min, volumeRange.max) * volume,
          mixerGroup: mixerGroup
        );

        activeSoundsCount++;
        activeSounds[soundId] = activeSoundsCount;
        // Lifetime stretches for lowered pitch but not for raised pitch. A 2 s clip at pitch 0.5
        // lives 2 / 0.5 + 0.5 = 4.5 s, and at pitch 2 it lives 2 / 1 + 0.5 = 2.5 s.
        Destroy(go, audio.clip.length / Math.Min(Math.Abs(audio.pitch), 1f) + 0.5f);
        ASync.WithDelay(delayBetweenSounds, 
          () => activeSounds[soundId]--, timeScale: TimeScale.Unity);

        return AudioOperations.a(audio);
      }
      else return new AudioOperations();
    }

    /// <summary>
    /// The inspector condition refers to isPlaying, which is true only in play mode.
    /// </summary>
    [Inspect("isPlaying")]
    [UsedImplicitly]
    public void playFromUnityEvent() => play();

    bool isPlaying => Application.isPlaying;
  }

  [Serializable]
  public class SoundInfoOption : UnityOption<SoundInfo> {
    [PublicAPI] public SoundInfoOption() {}
    [PublicAPI] public SoundInfoOption(Option<SoundInfo> value) : base(value) {}
  }

  public static class SoundInfoExts {
    public static void playIfSet(
      this SoundInfo sound, float volume = 1f, AudioMixerGroup mixerGroup = null
    ) => playIfSet(sound, SoundInfo.PlayIn.activeScene, volume, mixerGroup);

    public static void playIfSet(
      this SoundInfo sound, SoundInfo.PlayIn playIn, float volume = 1f, 
      AudioMixerGroup mixerGroup = null
    ) {
      if (sound) sound.play(playIn, volume, mixerGroup);
    }

    /// <summary>
    /// An empty option plays nothing, and a set one plays in the active scene at full volume.
    /// </summary>
    public static void playIfSet(this Option<SoundInfo> sound) {
      sound.each(_ => _.play());
    }
  }
}
