// Stand-in for Fabric.Crashlytics.Crashlytics (crash reporting): plain, writes to the log and keeps keys, user id and reports.
using System.Collections.Generic;
using System.Diagnostics;
using PluginStandIns;

namespace Fabric.Crashlytics
{
  public static class Crashlytics
  {
    /// <summary>One custom exception as it was reported.</summary>
    public sealed class Report
    {
      public string Name { get; internal set; }
      public string Reason { get; internal set; }
      public string StackTrace { get; internal set; }
    }

    static readonly Dictionary<string, string> sKeys = new Dictionary<string, string>();
    static readonly RecentList<Report> sReports = new RecentList<Report>(256);

    /// <summary>Host side: the user id set last (null before).</summary>
    public static string UserIdentifier { get; private set; }

    public static void SetKeyValue(string key, string value)
    {
      lock (sKeys) sKeys[key] = value;
      UnityEngine.Debug.Log("[Crashlytics] key " + key + " = " + value);
    }

    public static void SetUserIdentifier(string identifier)
    {
      UserIdentifier = identifier;
      UnityEngine.Debug.Log("[Crashlytics] user " + identifier);
    }

    public static void RecordCustomException(string name, string reason, string stackTraceString)
    {
      sReports.Add(new Report { Name = name, Reason = reason, StackTrace = stackTraceString ?? "" });
      UnityEngine.Debug.Log("[Crashlytics] exception " + name + ": " + reason + "\n" + stackTraceString);
    }

    public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
    {
      RecordCustomException(name, reason, stackTrace != null ? stackTrace.ToString() : "");
    }
  }
}
