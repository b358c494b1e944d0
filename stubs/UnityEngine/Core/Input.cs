// Stand-in for UnityEngine.Input: keys, mouse and touches that the host or a test sets (Press = one frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public static class Input
  {
    static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sUp = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sToPress = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sToHold = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sToRelease = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> sOneFrame = new HashSet<KeyCode>();
    static Touch[] sTouches = new Touch[0];

    public static Vector3 mousePosition { get; set; }
    public static bool touchSupported { get; set; } = true;
    public static bool mousePresent { get; set; }

    internal static void Reset()
    {
      sHeld.Clear(); sDown.Clear(); sUp.Clear(); sToPress.Clear(); sToHold.Clear(); sToRelease.Clear(); sOneFrame.Clear();
      sTouches = new Touch[0];
      mousePosition = Vector3.zero;
    }

    // ------------------------------------------------ host side

    /// <summary>The key is down for the next frame only (GetKeyDown, GetKey), and up the frame after.</summary>
    public static void PressKey(KeyCode key) { sToPress.Add(key); }
    /// <summary>The touches that the next frames see, until set again.</summary>
    public static void SetTouches(params Touch[] touches) { sTouches = touches ?? new Touch[0]; }

    internal static void BeginFrame()
    {
      sDown.Clear(); sUp.Clear();
      foreach (KeyCode k in sOneFrame) if (!sToHold.Contains(k) && sHeld.Remove(k)) sUp.Add(k);
      sOneFrame.Clear();
      foreach (KeyCode k in sToRelease) if (sHeld.Remove(k)) sUp.Add(k);
      foreach (KeyCode k in sToPress) { sHeld.Add(k); sDown.Add(k); sOneFrame.Add(k); }
      foreach (KeyCode k in sToHold) if (sHeld.Add(k)) sDown.Add(k);
      sToPress.Clear(); sToHold.Clear(); sToRelease.Clear();
    }

    internal static void EndFrame() { }

    // ------------------------------------------------ game side

    public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
    public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }

    public static float GetAxisRaw(string axisName)
    {
      switch (axisName)
      {
        case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
        case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
      }
      // An axis name other than these two gives 0 here, whereas Unity throws an ArgumentException
      // for an axis that is not set up.
      return 0f;
    }
    /// <summary>
    /// There is no smoothing here, so GetAxis returns the raw -1, 0 or 1, whereas Unity eases
    /// GetAxis toward that value by the axis sensitivity and gravity.
    /// </summary>
    public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

    public static bool GetButtonDown(string buttonName) { return ButtonKeys(buttonName, GetKeyDown); }
    static bool ButtonKeys(string name, Func<KeyCode, bool> test)
    {
      switch (name)
      {
        case "Submit": return test(KeyCode.Return) || test(KeyCode.Space);
        case "Cancel": return test(KeyCode.Escape);
        case "Jump": return test(KeyCode.Space);
        case "Fire1": return test(KeyCode.LeftControl) || test(KeyCode.Mouse0);
      }
      // An unknown button name gives false here, whereas Unity throws for a button that is not set
      // up.
      return false;
    }

    public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
    public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

    public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
    public static int touchCount { get { return sTouches.Length; } }
    public static Touch GetTouch(int index) { return sTouches[index]; }
  }

  public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

  public struct Touch
  {
    public int fingerId { get; set; }
    public Vector2 position { get; set; }
    public int tapCount { get; set; }
    public TouchPhase phase { get; set; }
  }
}
