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

    /// <summary>True after Play until Stop or until the clip's length (in scaled time) has passed.</summary>
    public bool isPlaying
    {
      get
      {
        if (mPlaying == null) return false;
        float length = clip != null && clip.name == mPlaying ? clip.length : 1f;
        return Time.time - mStart < length;
      }
    }

    public bool IsPlaying(string name) { return isPlaying && mPlaying == name; }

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
