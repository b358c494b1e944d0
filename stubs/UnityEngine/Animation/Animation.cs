// Stand-in for the legacy UnityEngine.Animation and AnimationClip: play state kept, nothing is animated.
using System;

namespace UnityEngine
{
  public sealed class AnimationClip : Object
  {
    public AnimationClip() { name = ""; }

    /// <summary>Seconds (Unity computes it from the curves; here it is set by the host).</summary>
    public float length { get; set; } = 1f;

    /// <summary>Nothing is sampled: there are no curves.</summary>
    public void SampleAnimation(GameObject go, float time) { }
  }

  public sealed class Animation : Behaviour
  {
    public AnimationClip clip;
    public bool playAutomatically = true;

    [NonSerialized] string mPlaying;
    [NonSerialized] float mStart;

    public bool Play()
    {
      if (clip == null) return false;
      return Play(clip.name);
    }

    public bool Play(string animation)
    {
      mPlaying = animation ?? "";
      mStart = Time.time;
      return true;
    }

    public void Stop() { mPlaying = null; }

    internal override void EngineActivated()
    {
      if (playAutomatically && clip != null) Play();
    }

    internal override void EngineDeactivated() { Stop(); }
  }
}
