// Stand-in for Unity Ads (UnityEngine.Advertisements): nothing is shown; a video is always ready and reports
// its result on the next frame, after Show has returned: Finished, or what a test chose through StandInAds.
using System;

namespace UnityEngine.Advertisements
{
  public enum ShowResult
  {
    Failed = 0,
    Skipped = 1,
    Finished = 2
  }

  public class ShowOptions
  {
    public Action<ShowResult> resultCallback { get; set; }
  }

  public static class Advertisement
  {
    /// <summary>True on the mobile platforms (Application.platform Android or IPhonePlayer).</summary>
    public static bool isSupported
    {
      get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    public static bool isInitialized { get { return StandInAds.Initialized; } }

    public static void Initialize(string gameId, bool testMode)
    {
      StandInAds.RecordInitialize(gameId, testMode);
    }

    /// <summary>True unless a test set the next result to Failed (StandInAds.SetNextResult).</summary>
    public static bool IsReady(string placementId)
    {
      return StandInAds.HasAd;
    }

    /// <summary>
    /// Reports the result through options.resultCallback on the next frame, once the video has played:
    /// Finished, or what a test chose.
    /// </summary>
    public static void Show(string placementId, ShowOptions options)
    {
      ShowResult result = StandInAds.TakeResult(placementId);
      if (options != null && options.resultCallback != null)
      {
        new GameObject("AdPlayer").AddComponent<AdPlayer>().played = () => options.resultCallback(result);
      }
    }

    class AdPlayer : MonoBehaviour
    {
      public Action played;

      void Update()
      {
        Destroy(gameObject);
        played();
      }
    }
  }
}
