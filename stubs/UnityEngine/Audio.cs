// Stand-in for Unity's engine: audio clips and sources on the DSP clock (silent), for running the SDK off-device.
using UnityEngine.Audio;

namespace UnityEngine {
  public sealed class AudioSettings {
    internal static double s_DspTime;
    public static double dspTime => s_DspTime;
  }

  public sealed class AudioClip : Object {
    [SerializeField] int m_Samples, m_Frequency = 44100;

    public float length => m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new() { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
  }

  public sealed class AudioListener : Behaviour {
    public static float volume { get; set; } = 1f;
  }

  // A playing source keeps the DSP time at which its clip position was 0, so scheduled clips chain without gaps.
  public sealed class AudioSource : Behaviour {
    [SerializeField] AudioClip m_Clip;
    [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
    [SerializeField] float m_Pitch = 1f, m_Volume = 1f;
    [SerializeField] bool m_Loop;
    bool m_Playing, m_Scheduled;
    double m_Anchor, m_ScheduledAt;
    float m_Time;

    public AudioClip clip { get => m_Clip; set => m_Clip = value; }
    public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }
    public float pitch {
      get => m_Pitch;
      set { float t = position(); m_Pitch = value; if (m_Playing) m_Anchor = dsp - t / speed; }
    }
    public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
    public bool loop { get => m_Loop; set => m_Loop = value; }
    public float time => position();
    // A scheduled source counts as playing before it is heard.
    public bool isPlaying => m_Playing || m_Scheduled;

    static double dsp => AudioSettings.s_DspTime;
    double speed => System.Math.Max(System.Math.Abs((double)m_Pitch), 1e-6);
    float position() => m_Playing ? (float)((dsp - m_Anchor) * speed) : m_Time;

    public void Play() {
      if (!isActiveAndEnabled) { Debug.LogWarning($"{name}: a disabled AudioSource stays silent", this); return; }
      if (m_Clip == null) return;
      if (m_Playing) m_Time = 0;
      m_Scheduled = false;
      m_Playing = true;
      m_Anchor = dsp - m_Time / speed;
    }
    public void PlayScheduled(double time) {
      if (!isActiveAndEnabled) { Debug.LogWarning($"{name}: a disabled AudioSource stays silent", this); return; }
      m_Playing = false;
      m_Scheduled = true;
      m_ScheduledAt = time;
      m_Time = 0;
    }
    public void Stop() {
      m_Playing = m_Scheduled = false;
      m_Time = 0;
    }

    // Sources play on awake.
    internal override void onEnabled() { if (m_Clip != null) Play(); }
    internal override void onDisabled() => Stop();

    // Step 5 of a frame: start due scheduled sources, then wrap or end clips that reached their length.
    internal void advance() {
      if (m_Destroyed || !isActiveAndEnabled) return;
      if (m_Scheduled && dsp >= m_ScheduledAt) { m_Scheduled = false; m_Playing = true; m_Anchor = m_ScheduledAt; }
      if (!m_Playing) return;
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
