// Host side of the stand-in analytics service (not part of Unity Analytics): the events and user id the game sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
  public static class StandInAnalytics
  {
    public sealed class RecordedEvent
    {
      internal RecordedEvent(string name, IReadOnlyDictionary<string, object> parameters)
      {
        Name = name;
        Parameters = parameters;
      }

      public string Name { get; private set; }

      /// <summary>A copy of the event data as it was when sent (empty when none was given).</summary>
      public IReadOnlyDictionary<string, object> Parameters { get; private set; }
    }

    static readonly List<RecordedEvent> sEvents = new List<RecordedEvent>();

    /// <summary>Custom events in the order they were sent.</summary>
    public static IReadOnlyList<RecordedEvent> Events { get { return sEvents; } }

    /// <summary>The last id given to Analytics.SetUserId (null until then).</summary>
    public static string UserId { get; private set; }

    /// <summary>Forgets the events and the user id.</summary>
    public static void Reset()
    {
      sEvents.Clear();
      UserId = null;
    }

    internal static RecordedEvent Record(string name, IDictionary<string, object> data)
    {
      var copy = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
      var recorded = new RecordedEvent(name, copy);
      sEvents.Add(recorded);
      return recorded;
    }

    internal static void RecordUserId(string userId)
    {
      UserId = userId;
    }
  }
}
