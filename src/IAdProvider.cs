using System.Collections.Generic;

/// <summary>
/// One interstitial ad network driven by AdsManager. A provider reports back through
/// AdsManager.OnInterstitialCached, OnInterstitialFailedToCache and OnInterstitialFinished
/// (through QueueAction when called from another thread).
/// </summary>
public interface IAdProvider {

    /// <summary>
    /// Network name as used in the network lists, e.g. "admob".
    /// </summary>
    string ProviderId { get; }

    /// <summary>
    /// options holds the provider's entry of the "networks" options, or null when it has none.
    /// </summary>
    void Init(AdsManager manager, Dictionary<string, object> options);

    bool IsAdAvailable(string location);

    void CacheInterstitial(string location);

    /// <summary>
    /// Returns whether an ad is being shown.
    /// </summary>
    bool ShowInterstitial(string location);
}
