// Stand-in for InControl.InputDevice: a device whose controls the host or a test presses
// (Press is down for the next frame only).
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
  public class InputDevice
  {
    readonly Dictionary<InputControlType, InputControl> mControls = new Dictionary<InputControlType, InputControl>();
    TwoAxisInputControl mLeftStick;

    public InputControl GetControl(InputControlType controlType)
    {
      // Each control type gets its own idle control the first time it is asked for, so no type is
      // ever missing; InControl itself returns InputControl.Null for a control the device lacks.
      if (!mControls.TryGetValue(controlType, out InputControl control))
      {
        control = new InputControl();
        mControls[controlType] = control;
      }
      return control;
    }

    public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
    public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
    public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
    public InputControl DPadUp { get { return GetControl(InputControlType.DPadUp); } }
    public InputControl DPadDown { get { return GetControl(InputControlType.DPadDown); } }
    public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
    public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }
    public InputControl LeftStickLeft { get { return GetControl(InputControlType.LeftStickLeft); } }
    public InputControl LeftStickRight { get { return GetControl(InputControlType.LeftStickRight); } }
    public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }

    public TwoAxisInputControl LeftStick
    {
      get
      {
        if (mLeftStick == null)
        {
          mLeftStick = new TwoAxisInputControl(GetControl(InputControlType.LeftStickLeft), GetControl(InputControlType.LeftStickRight),
            GetControl(InputControlType.LeftStickUp), GetControl(InputControlType.LeftStickDown));
        }
        return mLeftStick;
      }
    }

    /// <summary>The control is down for the next frame only, and up the frame after.</summary>
    public void Press(InputControlType controlType) { GetControl(controlType).PressOneFrame(); }
  }
}
