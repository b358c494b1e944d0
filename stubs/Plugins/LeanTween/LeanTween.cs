// Stand-in for LeanTween: value tweens with linear interpolation, advanced each frame's Update by a hidden
// DontDestroyOnLoad object (unscaled time with setIgnoreTimeScale(true)); a tween ends with its GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
  static LeanTweenRunner sRunner;

  public static LTDescr value(GameObject gameObject, float from, float to, float time)
  {
    var tween = new LTDescr(gameObject, from, to, time, Time.frameCount);
    Runner().Add(tween);
    return tween;
  }

  static LeanTweenRunner Runner()
  {
    // after an engine reset the old runner's scene is gone (the runner is not run any more): make a new one
    if (sRunner == null || !sRunner.gameObject.scene.IsValid())
    {
      var go = new GameObject("~LeanTween");
      go.hideFlags = HideFlags.HideAndDontSave;
      UnityEngine.Object.DontDestroyOnLoad(go);
      sRunner = go.AddComponent<LeanTweenRunner>();
    }
    return sRunner;
  }
}

public class LTDescr
{
  readonly GameObject mTarget;
  readonly bool mHasTarget;
  readonly float mFrom, mTo, mTime;
  readonly int mStartFrame;
  float mPassed;
  bool mIgnoreTimeScale;
  Action<float> mOnUpdate;
  Action mOnComplete;
  Action<object> mOnCompleteWithParam;

  internal LTDescr(GameObject target, float from, float to, float time, int startFrame)
  {
    mTarget = target;
    mHasTarget = !ReferenceEquals(target, null);
    mFrom = from; mTo = to; mTime = time;
    mStartFrame = startFrame;
  }

  public LTDescr setOnUpdate(Action<float> onUpdate) { mOnUpdate = onUpdate; return this; }
  public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { mIgnoreTimeScale = useUnScaledTime; return this; }
  public LTDescr setOnComplete(Action<object> onComplete) { mOnCompleteWithParam = onComplete; return this; }

  /// <summary>Advances one frame; false when the tween is over.</summary>
  internal bool Step()
  {
    if (mHasTarget && mTarget == null) return false;
    // a tween starts with the frame after the one it was made in
    if (Time.frameCount <= mStartFrame) return true;
    mPassed += mIgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
    bool done = mTime <= 0f || mPassed >= mTime;
    float t = done ? 1f : mPassed / mTime;
    mOnUpdate?.Invoke(mFrom + (mTo - mFrom) * t);
    if (!done) return true;
    mOnComplete?.Invoke();
    mOnCompleteWithParam?.Invoke(null);
    return false;
  }
}

internal class LeanTweenRunner : MonoBehaviour
{
  [NonSerialized] List<LTDescr> mTweens;

  internal void Add(LTDescr tween)
  {
    if (mTweens == null) mTweens = new List<LTDescr>();
    mTweens.Add(tween);
  }

  void Update()
  {
    if (mTweens == null) return;
    foreach (LTDescr tween in mTweens.ToArray())
    {
      bool goesOn;
      try { goesOn = tween.Step(); }
      catch (Exception e) { EngineHost.ReportException(e); goesOn = false; }
      if (!goesOn) mTweens.Remove(tween);
    }
  }
}
