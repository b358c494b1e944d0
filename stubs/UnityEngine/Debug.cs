// Stand-in for UnityEngine.Debug: writes the game's log to the console.
using System;

namespace UnityEngine
{
  public static class Debug
  {
    public static void Log(object message) { Write("", message); }
    public static void LogWarning(object message) { Write("Warning: ", message); }
    public static void LogError(object message) { Write("Error: ", message); }
    public static void LogException(Exception exception) { Write("Exception: ", exception); }

    public static void DrawLine(Vector3 start, Vector3 end) { }

    /// <summary>Host side: where the log goes (the console by default).</summary>
    public static Action<string> Output = Console.WriteLine;

    static void Write(string prefix, object message)
    {
      Output?.Invoke(prefix + (message == null ? "Null" : message.ToString()));
    }
  }
}
