// Host side of the stand-in ad service (not part of Unity Ads): a video is always ready and plays to its end;
// a test may choose how the next one ends.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
  public static class StandInAds
  {
    static ShowResult sNextResult = ShowResult.Finished;
    static readonly List<string> sShown = new List<string>();

    /// <summary>TEST ONLY. The next Show reports this result (Failed: no ad is ready); then the videos play to their end again.</summary>
    public static void SetNextResult(ShowResult result)
    {
      sNextResult = result;
    }

    /// <summary>Game id given to Advertisement.Initialize (null until then).</summary>
    public static string GameId { get; private set; }

    /// <summary>testMode given to Advertisement.Initialize.</summary>
    public static bool TestMode { get; private set; }

    /// <summary>Placements of the ads that ran (Show with a ready ad), in order.</summary>
    public static IReadOnlyList<string> Shown { get { return sShown; } }

    /// <summary>Forgets the initialization, the chosen result and the shown list.</summary>
    public static void Reset()
    {
      sNextResult = ShowResult.Finished;
      sShown.Clear();
      GameId = null;
      TestMode = false;
      Initialized = false;
    }

    internal static bool Initialized { get; private set; }

    internal static bool HasAd { get { return sNextResult != ShowResult.Failed; } }

    internal static void RecordInitialize(string gameId, bool testMode)
    {
      GameId = gameId;
      TestMode = testMode;
      Initialized = true;
    }

    internal static ShowResult TakeResult(string placementId)
    {
      ShowResult result = sNextResult;
      if (HasAd)
      {
        sShown.Add(placementId);
      }
      sNextResult = ShowResult.Finished;
      return result;
    }
  }
}
