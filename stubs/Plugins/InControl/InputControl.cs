// Stand-in for InControl.InputControl: one button or axis whose value the host or a test sets;
// WasPressed/WasReleased compare with the previous frame (UnityEngine.Time.frameCount), computed lazily.
using UnityEngine;

namespace InControl
{
  public class InputControl
  {
    // a value above this counts as pressed (analog axes and triggers)
    const float kPressThreshold = 0.5f;

    // host-set value that holds from the next frame on; a queued one-frame press
    float mHeld;
    float? mToHold;
    bool mPressQueued;

    // state of frame mFrame and of the frame before it
    int mFrame;
    float mValue;
    float mPrevValue;

    internal InputControl()
    {
      mFrame = Time.frameCount;
    }

    public float Value { get { Refresh(); return mValue; } }
    public bool IsPressed { get { Refresh(); return mValue > kPressThreshold; } }
    public bool WasPressed { get { Refresh(); return mValue > kPressThreshold && !(mPrevValue > kPressThreshold); } }
    public bool WasReleased { get { Refresh(); return !(mValue > kPressThreshold) && mPrevValue > kPressThreshold; } }

    public static implicit operator bool(InputControl control) { return control != null && control.IsPressed; }

    internal void PressOneFrame()
    {
      Refresh();
      mPressQueued = true;
    }

    // ------------------------------------------------ frame bookkeeping

    void Refresh()
    {
      int frame = Time.frameCount;
      if (frame == mFrame) return;
      if (frame < mFrame)
      {
        // the engine was reset: start again with nothing held
        mHeld = mValue = mPrevValue = 0f;
        mToHold = null;
        mPressQueued = false;
        mFrame = frame;
        return;
      }
      // the first frame after the last one seen takes the queued changes
      if (mToHold.HasValue) { mHeld = mToHold.Value; mToHold = null; }
      float next = mPressQueued ? Mathf.Max(mHeld, 1f) : mHeld;
      mPressQueued = false;
      if (frame == mFrame + 1)
      {
        mPrevValue = mValue;
        mValue = next;
      }
      else
      {
        // frames passed unseen: the one-frame press (if any) lies behind, the held value goes on
        mPrevValue = frame == mFrame + 2 ? next : mHeld;
        mValue = mHeld;
      }
      mFrame = frame;
    }
  }
}
