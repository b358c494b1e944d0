// Host side of the stand-in ad service (not part of Unity Ads): a test arms one ad and chooses how it ends.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
  public static class StandInAds
  {
    static bool sHasAd;
    static ShowResult sNextResult;
    static readonly List<string> sShown = new List<string>();

    /// <summary>TEST ONLY. Makes one ad ready; the next Show reports this result and disarms it.</summary>
    public static void SetNextResult(ShowResult result)
    {
      sHasAd = true;
      sNextResult = result;
    }

    /// <summary>Game id given to Advertisement.Initialize (null until then).</summary>
    public static string GameId { get; private set; }

    /// <summary>testMode given to Advertisement.Initialize.</summary>
    public static bool TestMode { get; private set; }

    /// <summary>Placements of the ads that ran (Show with an armed ad), in order.</summary>
    public static IReadOnlyList<string> Shown { get { return sShown; } }

    /// <summary>Forgets the initialization, the armed ad and the shown list.</summary>
    public static void Reset()
    {
      sHasAd = false;
      sNextResult = ShowResult.Failed;
      sShown.Clear();
      GameId = null;
      TestMode = false;
      Initialized = false;
    }

    internal static bool Initialized { get; private set; }

    internal static bool HasAd { get { return sHasAd; } }

    internal static void RecordInitialize(string gameId, bool testMode)
    {
      GameId = gameId;
      TestMode = testMode;
      Initialized = true;
    }

    internal static ShowResult TakeResult(string placementId)
    {
      if (!sHasAd)
      {
        return ShowResult.Failed;
      }
      sHasAd = false;
      sShown.Add(placementId);
      return sNextResult;
    }
  }
}
