// Stand-in for NativeDialogs (native message boxes): logs each dialog and keeps it pending until the host
// or a test answers it (Answer), which calls the game's callback with the button index.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeDialogs
{
  public sealed class Dialog
  {
    public string Title { get; internal set; }
    public string Message { get; internal set; }
    public IReadOnlyList<string> Buttons { get; internal set; }
    internal Action<int> mOnButton;
  }

  readonly Queue<Dialog> mPending = new Queue<Dialog>();

  public static NativeDialogs Instance { get; } = new NativeDialogs();

  NativeDialogs() { }

  public void ShowMessageBox(string title, string message, string[] buttons, Action<int> onButton)
  {
    var dialog = new Dialog { Title = title, Message = message, Buttons = (string[])(buttons ?? new string[0]).Clone(), mOnButton = onButton };
    mPending.Enqueue(dialog);
    Debug.Log("[NativeDialogs] " + title + ": " + message + " [" + string.Join(" | ", dialog.Buttons) + "]");
  }

  // ------------------------------------------------ host side

  /// <summary>The dialog on screen (the oldest not yet answered), or null.</summary>
  public Dialog PendingDialog { get { return mPending.Count > 0 ? mPending.Peek() : null; } }

  /// <summary>Presses a button of the pending dialog: it closes and the game's callback gets the index.</summary>
  public void Answer(int button)
  {
    if (mPending.Count == 0) throw new InvalidOperationException("NativeDialogs: no dialog is showing.");
    if (button < 0 || button >= mPending.Peek().Buttons.Count) throw new ArgumentOutOfRangeException(nameof(button));
    Dialog dialog = mPending.Dequeue();
    try { dialog.mOnButton?.Invoke(button); }
    catch (Exception e) { EngineHost.ReportException(e); }
  }
}
