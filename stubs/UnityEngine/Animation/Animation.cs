// Stand-in for the legacy UnityEngine.Animation and AnimationClip: a component that holds a clip, nothing is animated.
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
  }
}
