// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerSnapshot: TransitionTo records which snapshot is active, mixes nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
  public class AudioMixer : Object
  {
    // snapshots made without a mixer share this one
    internal static readonly AudioMixer sDefault = new AudioMixer("AudioMixer");

    [NonSerialized] internal readonly List<AudioMixerSnapshot> mSnapshots = new List<AudioMixerSnapshot>();

    public AudioMixer(string name) { this.name = name; }

    /// <summary>The snapshot last transitioned to (null before any transition).</summary>
    public AudioMixerSnapshot activeSnapshot { get; internal set; }

    /// <summary>The time (Time.unscaledTime) at which the last transition ends.</summary>
    public float transitionEndTime { get; internal set; }

    public AudioMixerSnapshot FindSnapshot(string name)
    {
      foreach (AudioMixerSnapshot s in mSnapshots) if (s.name == name) return s;
      return null;
    }
  }

  public class AudioMixerSnapshot : Object
  {
    readonly AudioMixer mMixer;

    /// <summary>A snapshot of the mixer (or of a shared default mixer when mixer is null).</summary>
    public AudioMixerSnapshot(AudioMixer mixer, string name)
    {
      mMixer = mixer ?? AudioMixer.sDefault;
      this.name = name ?? "";
      mMixer.mSnapshots.Add(this);
    }

    public AudioMixer audioMixer { get { return mMixer; } }

    public void TransitionTo(float timeToReach)
    {
      mMixer.activeSnapshot = this;
      mMixer.transitionEndTime = Time.unscaledTime + Mathf.Max(0f, timeToReach);
    }
  }
}
