// Stand-in for InControl.TwoAxisInputControl: a stick whose value comes from its four direction controls.
using UnityEngine;

namespace InControl
{
  public class TwoAxisInputControl
  {
    readonly InputControl mLeft, mRight, mUp, mDown;

    internal TwoAxisInputControl(InputControl left, InputControl right, InputControl up, InputControl down)
    {
      mLeft = left; mRight = right; mUp = up; mDown = down;
    }

    public Vector2 Value { get { return new Vector2(mRight.Value - mLeft.Value, mUp.Value - mDown.Value); } }
  }
}
