// Stand-in for Fabric.Crashlytics.Crashlytics (crash reporting): plain, writes to the log.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
  public static class Crashlytics
  {
    public static void SetKeyValue(string key, string value)
    {
      UnityEngine.Debug.Log("[Crashlytics] key " + key + " = " + value);
    }

    public static void SetUserIdentifier(string identifier)
    {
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
