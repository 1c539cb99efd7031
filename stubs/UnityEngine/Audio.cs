// Stand-in for Unity's engine: audio clips and sources on the DSP clock (silent), for running the SDK off-device.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
  public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

  public sealed class AudioSettings {
    internal static double s_DspTime;
    public static double dspTime => s_DspTime;
  }

  public sealed class AudioClip : Object {
    [SerializeField] int m_Samples, m_Channels = 1, m_Frequency = 44100;

    public float length => m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f;
    public int samples => m_Samples;
    public int frequency => m_Frequency;
    public int channels => m_Channels;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new() { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
  }

  public sealed class AudioListener : Behaviour {
    public static float volume { get; set; } = 1f;
    public static bool pause { get; set; }
  }

  // A playing source keeps the DSP time at which its clip position was 0, so scheduled clips chain without gaps.
  public sealed class AudioSource : Behaviour {
    [SerializeField] AudioClip m_Clip;
    [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
    [SerializeField] float m_Pitch = 1f, m_Volume = 1f;
    [SerializeField] bool m_Loop, m_Mute, m_PlayOnAwake = true;
    bool m_Playing, m_Paused, m_Scheduled;
    double m_Anchor, m_ScheduledAt;
    float m_Time;
    readonly List<double> m_OneShotEnds = new();

    public AudioClip clip { get => m_Clip; set => m_Clip = value; }
    public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }
    public float pitch {
      get => m_Pitch;
      set { float t = position(); m_Pitch = value; if (m_Playing) m_Anchor = dsp - t / speed; }
    }
    public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
    public bool loop { get => m_Loop; set => m_Loop = value; }
    public bool mute { get => m_Mute; set => m_Mute = value; }
    public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
    public float time { get => position(); set { m_Time = value; if (m_Playing) m_Anchor = dsp - value / speed; } }
    // As in Unity, a scheduled source counts as playing before it is heard.
    public bool isPlaying => (m_Playing && !m_Paused) || m_Scheduled || m_OneShotEnds.Count > 0;

    static double dsp => AudioSettings.s_DspTime;
    double speed => System.Math.Max(System.Math.Abs((double)m_Pitch), 1e-6);
    float position() => m_Playing && !m_Paused ? (float)((dsp - m_Anchor) * speed) : m_Time;

    public void Play() {
      if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source", this); return; }
      if (m_Clip == null) return;
      if (m_Playing) m_Time = 0;
      m_Scheduled = m_Paused = false;
      m_Playing = true;
      m_Anchor = dsp - m_Time / speed;
    }
    public void Play(ulong delay) => PlayScheduled(dsp + delay / 44100.0);
    public void PlayScheduled(double time) {
      if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source", this); return; }
      m_Playing = m_Paused = false;
      m_Scheduled = true;
      m_ScheduledAt = time;
      m_Time = 0;
    }
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
      if (clip == null || !isActiveAndEnabled) return;
      m_OneShotEnds.Add(dsp + clip.length / speed);
    }
    public void Stop() {
      m_Playing = m_Paused = m_Scheduled = false;
      m_Time = 0;
      m_OneShotEnds.Clear();
    }
    public void Pause() { if (m_Playing && !m_Paused) { m_Time = position(); m_Paused = true; } }
    public void UnPause() { if (m_Paused) { m_Paused = false; m_Anchor = dsp - m_Time / speed; } }

    internal override void onEnabled() { if (m_PlayOnAwake && m_Clip != null) Play(); }
    internal override void onDisabled() => Stop();

    // Step 5 of a frame: start due scheduled sources, then wrap or end clips that reached their length.
    internal void advance() {
      if (m_Destroyed || !isActiveAndEnabled) return;
      m_OneShotEnds.RemoveAll(end => dsp >= end);
      if (m_Scheduled && dsp >= m_ScheduledAt) { m_Scheduled = false; m_Playing = true; m_Anchor = m_ScheduledAt; }
      if (!m_Playing || m_Paused) return;
      double len = m_Clip != null ? m_Clip.length / speed : 0;
      if (dsp >= m_Anchor + len) {
        if (!m_Loop || len <= 0) { m_Playing = false; m_Time = 0; return; }
        while (dsp >= m_Anchor + len) m_Anchor += len;
      }
      m_Time = (float)((dsp - m_Anchor) * speed);
    }
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object {}
}
