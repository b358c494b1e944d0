// Stand-in for Fabric.Answers.Answers (analytics events): plain, writes each event to the log and keeps the latest.
using System.Collections.Generic;
using System.Linq;
using PluginStandIns;
using UnityEngine;

namespace Fabric.Answers
{
  public static class Answers
  {
    /// <summary>One event as it was logged (a copy of its attributes).</summary>
    public sealed class LoggedEvent
    {
      public string Kind { get; internal set; }
      public string Name { get; internal set; }
      public IReadOnlyDictionary<string, object> Attributes { get; internal set; }
      /// <summary>Score and success of a LevelEnd event (null for the others).</summary>
      public double? Score { get; internal set; }
      public bool? Success { get; internal set; }
    }

    static readonly RecentList<LoggedEvent> sEvents = new RecentList<LoggedEvent>(256);

    /// <summary>Host side: the latest events, oldest first.</summary>
    public static IReadOnlyList<LoggedEvent> Events { get { return sEvents; } }

    public static void LogLevelStart(string levelName, Dictionary<string, object> customAttributes)
    {
      Record("LevelStart", levelName, customAttributes, null, null);
    }

    public static void LogLevelEnd(string levelName, double score, bool success, Dictionary<string, object> customAttributes)
    {
      Record("LevelEnd", levelName, customAttributes, score, success);
    }

    public static void LogCustom(string eventName, Dictionary<string, object> customAttributes)
    {
      Record("Custom", eventName, customAttributes, null, null);
    }

    static void Record(string kind, string name, Dictionary<string, object> attributes, double? score, bool? success)
    {
      var copy = attributes != null ? new Dictionary<string, object>(attributes) : new Dictionary<string, object>();
      sEvents.Add(new LoggedEvent { Kind = kind, Name = name, Attributes = copy, Score = score, Success = success });
      string extra = score.HasValue ? " score=" + score.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " success=" + success : "";
      string fields = string.Join(", ", copy.Select(p => p.Key + "=" + p.Value));
      Debug.Log("[Answers] " + kind + " " + name + extra + (fields.Length > 0 ? " {" + fields + "}" : ""));
    }
  }
}
