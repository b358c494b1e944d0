// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerSnapshot: TransitionTo records which snapshot is active, mixes nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
  public class AudioMixer : Object
  {
    /// <summary>The snapshot last transitioned to (null before any transition).</summary>
    public AudioMixerSnapshot activeSnapshot { get; internal set; }

    /// <summary>The time (Time.unscaledTime) at which the last transition ends.</summary>
    public float transitionEndTime { get; internal set; }
  }

  public class AudioMixerSnapshot : Object
  {
    readonly AudioMixer mMixer;

    public void TransitionTo(float timeToReach)
    {
      mMixer.activeSnapshot = this;
      mMixer.transitionEndTime = Time.unscaledTime + Mathf.Max(0f, timeToReach);
    }
  }
}
