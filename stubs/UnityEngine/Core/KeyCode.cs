// Stand-in for UnityEngine.KeyCode (the engine's values).
namespace UnityEngine
{
  /// <summary>
  /// Only a few of Unity's keys are defined.
  /// </summary>
  public enum KeyCode
  {
    Return = 13,
    Escape = 27,
    Space = 32,
    UpArrow = 273,
    DownArrow = 274,
    RightArrow = 275,
    LeftArrow = 276,
    F12 = 293,
    A = 97,
    D = 100,
    M = 109,
    S = 115,
    W = 119,
    LeftShift = 304,
    LeftControl = 306,
    Mouse0 = 323,
  }
}
