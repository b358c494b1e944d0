// Stand-in for Unity Analytics (UnityEngine.Analytics): events are written to the log and kept in StandInAnalytics.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
  public enum AnalyticsResult
  {
    Ok = 0,
    NotInitialized = 1,
    UnsupportedPlatform = 7
  }

  public static class Analytics
  {
    public static AnalyticsResult CustomEvent(string customEventName)
    {
      return CustomEvent(customEventName, null);
    }

    /// <summary>
    /// This stub always returns Ok; Unity Analytics can return other results, such as
    /// NotInitialized.
    /// </summary>
    public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
    {
      StandInAnalytics.RecordedEvent recorded = StandInAnalytics.Record(customEventName, eventData);
      string parameters = string.Join(", ", recorded.Parameters.Select(kv => kv.Key + "=" + kv.Value));
      Debug.Log("[Analytics] " + customEventName + (parameters.Length > 0 ? " {" + parameters + "}" : ""));
      return AnalyticsResult.Ok;
    }

    public static AnalyticsResult SetUserId(string userId)
    {
      StandInAnalytics.RecordUserId(userId);
      Debug.Log("[Analytics] user id " + userId);
      return AnalyticsResult.Ok;
    }
  }
}
