// Stand-in for UnityEngine.AudioSource, AudioListener and AudioClip: play state and timing kept, no sound.
using System;

namespace UnityEngine
{
  public sealed class AudioClip : Object
  {
    int mSamples;
    int mFrequency = 44100;

    AudioClip() { }

    /// <summary>A clip of lengthSamples samples per channel at frequency Hz (length = samples / frequency).</summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
      if (lengthSamples < 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Invalid clip settings.");
      return new AudioClip { name = name ?? "", mSamples = lengthSamples, mFrequency = frequency };
    }

    public float length { get { return mSamples / (float)mFrequency; } }
  }

  /// <summary>The listener: global volume and pause. Audio runs on unscaled time; pause holds it.</summary>
  public sealed class AudioListener : Behaviour
  {
    static float sVolume = 1f;
    static bool sPause;
    static float sPauseStarted;
    static float sPausedTotal;

    public static float volume { get { return sVolume; } set { sVolume = Mathf.Clamp01(value); } }

    public static bool pause
    {
      get { return sPause; }
      set
      {
        if (value == sPause) return;
        if (value) sPauseStarted = Time.unscaledTime;
        else sPausedTotal += Time.unscaledTime - sPauseStarted;
        sPause = value;
      }
    }

    // unscaled time that stands still while the listener is paused
    internal static float PausableClock { get { return (sPause ? sPauseStarted : Time.unscaledTime) - sPausedTotal; } }
  }

  public sealed class AudioSource : Behaviour
  {
    public AudioClip clip;
    public float volume = 1f;
    public bool loop;
    public bool playOnAwake = true;
    public bool ignoreListenerVolume;
    public bool ignoreListenerPause;
    [SerializeField] float m_Pitch = 1f;

    // runtime state: the playback position is (clock - mStart) * |pitch|
    [NonSerialized] bool mPlaying;
    [NonSerialized] bool mPaused;
    [NonSerialized] float mStart;
    [NonSerialized] float mPausedAt;
    [NonSerialized] float mOneShotsUntil = float.NegativeInfinity;

    float Clock { get { return ignoreListenerPause ? Time.unscaledTime : AudioListener.PausableClock; } }
    float Rate { get { return Mathf.Max(Mathf.Abs(m_Pitch), 1e-6f); } }
    float Position { get { return mPaused ? mPausedAt : (Clock - mStart) * Rate; } }

    /// <summary>True after Play until Stop, or until the clip has played through when not looping.</summary>
    public bool isPlaying
    {
      get
      {
        if (Clock < mOneShotsUntil) return true;
        if (!mPlaying || mPaused || clip == null) return false;
        return loop || Position < clip.length;
      }
    }

    public void Play() { PlayDelayed(0f); }

    public void PlayDelayed(float delay)
    {
      if (!isActiveAndEnabled)
      {
        Debug.LogWarning("Can not play a disabled audio source");
        return;
      }
      mPlaying = true;
      mPaused = false;
      mStart = Clock + Mathf.Max(0f, delay);
    }

    public void Stop()
    {
      mPlaying = false;
      mPaused = false;
      mOneShotsUntil = float.NegativeInfinity;
    }

    public void Pause()
    {
      if (!mPlaying || mPaused) return;
      mPausedAt = Position;
      mPaused = true;
    }

    internal override void EngineActivated()
    {
      if (playOnAwake && enabled && clip != null) Play();
    }

    internal override void EngineDeactivated() { Stop(); }
  }
}
