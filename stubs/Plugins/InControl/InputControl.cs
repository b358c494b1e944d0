// Stand-in for InControl.InputControl: one button or axis that the host or a test presses for one frame;
// WasPressed/WasReleased compare with the previous frame (UnityEngine.Time.frameCount), computed lazily.
using UnityEngine;

namespace InControl
{
  public class InputControl
  {
    // a value above this counts as pressed (analog axes and triggers)
    const float kPressThreshold = 0.5f;

    // a queued one-frame press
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
        // the engine was reset: start again with nothing pressed
        mValue = mPrevValue = 0f;
        mPressQueued = false;
        mFrame = frame;
        return;
      }
      // the first frame after the last one seen takes the queued press
      float next = mPressQueued ? 1f : 0f;
      mPressQueued = false;
      if (frame == mFrame + 1)
      {
        mPrevValue = mValue;
        mValue = next;
      }
      else
      {
        // frames passed unseen: the one-frame press (if any) lies behind
        mPrevValue = frame == mFrame + 2 ? next : 0f;
        mValue = 0f;
      }
      mFrame = frame;
    }
  }
}
