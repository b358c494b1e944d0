// Stand-in for InControl.InputControlType: the controls the game's sources name.
namespace InControl
{
  public enum InputControlType
  {
    LeftStickUp,
    LeftStickDown,
    LeftStickLeft,
    LeftStickRight,
    DPadUp,
    DPadDown,
    DPadLeft,
    DPadRight,
    Action1,
    Action2,
    Action3,
    RightTrigger,
    Back,
    Pause
  }
}
