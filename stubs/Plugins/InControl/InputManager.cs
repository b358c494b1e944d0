// Stand-in for InControl.InputManager: one device stands for both the active device and the active
// controller (this machine has one input source); the host may replace it.
namespace InControl
{
  public static class InputManager
  {
    static InputDevice sDevice = new InputDevice();

    /// <summary>The device the game reads; the host may set a fresh one (null makes a new, idle device).</summary>
    public static InputDevice ActiveDevice
    {
      get { return sDevice; }
      set { sDevice = value ?? new InputDevice(); }
    }

    public static InputDevice ActiveControllerDevice { get { return sDevice; } }
  }
}
