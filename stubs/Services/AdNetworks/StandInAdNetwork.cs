// Stand-in for the interstitial ad networks behind AdsManager (the AdMob, InMobi and Chartboost plug-ins,
// each wrapped as the game's IAdProvider): nothing is shown; a network finds an ad unless the host says
// it has none, and it answers through AdsManager.QueueAction, as an SDK calling back from its own thread.
// It implements the game's interface, so Game.csproj compiles this folder (Stubs.csproj leaves it out).
using System.Collections.Generic;
using UnityEngine;

public class StandInAdNetwork : IAdProvider
{
  /// <summary>The networks that AdsManager's lists name; AdsManager registers one of each.</summary>
  public static readonly string[] Ids = { "admob", "inmobi", "chartboost" };

  static readonly Dictionary<string, StandInAdNetwork> sNetworks = new Dictionary<string, StandInAdNetwork>();

  /// <summary>Host side: the network made last under this id (by the AdsManager that woke last).</summary>
  public static StandInAdNetwork Get(string id)
  {
    return sNetworks[id];
  }

  AdsManager mManager;
  bool mCached;

  public StandInAdNetwork(string id)
  {
    ProviderId = id;
    HasFill = true;
    sNetworks[id] = this;
  }

  public string ProviderId { get; private set; }

  /// <summary>Host side: whether a cache request finds an ad (true until the host says otherwise).</summary>
  public bool HasFill { get; set; }

  /// <summary>Host side: how many ads this network showed.</summary>
  public int Shown { get; private set; }

  public void Init(AdsManager manager, Dictionary<string, object> options)
  {
    mManager = manager;
  }

  public bool IsAdAvailable(string location)
  {
    return mCached;
  }

  public void CacheInterstitial(string location)
  {
    bool fill = HasFill;
    Debug.Log("[AdNetwork] " + ProviderId + " caches an interstitial for " + location + (fill ? "" : ": no fill"));
    mManager.QueueAction(() =>
    {
      if (fill)
      {
        mCached = true;
        mManager.OnInterstitialCached(this, location);
      }
      else
      {
        mManager.OnInterstitialFailedToCache(this, location);
      }
    });
  }

  public bool ShowInterstitial(string location)
  {
    if (!mCached)
    {
      return false;
    }
    mCached = false;
    Shown++;
    Debug.Log("[AdNetwork] " + ProviderId + " shows an interstitial");
    mManager.QueueAction(() => mManager.OnInterstitialFinished(this));
    return true;
  }
}
