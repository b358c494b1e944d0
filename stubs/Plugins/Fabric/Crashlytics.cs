// Stand-in for Fabric.Crashlytics.Crashlytics (crash reporting): plain, writes to the log and keeps the user id.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
  public static class Crashlytics
  {
    /// <summary>Host side: the user id set last (null before).</summary>
    public static string UserIdentifier { get; private set; }

    public static void SetKeyValue(string key, string value)
    {
      UnityEngine.Debug.Log("[Crashlytics] key " + key + " = " + value);
    }

    public static void SetUserIdentifier(string identifier)
    {
      UserIdentifier = identifier;
      UnityEngine.Debug.Log("[Crashlytics] user " + identifier);
    }

    public static void RecordCustomException(string name, string reason, string stackTraceString)
    {
      UnityEngine.Debug.Log("[Crashlytics] exception " + name + ": " + reason + "\n" + stackTraceString);
    }

    public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
    {
      RecordCustomException(name, reason, stackTrace != null ? stackTrace.ToString() : "");
    }
  }
}
