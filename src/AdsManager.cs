/*
 * Picks which ad networks serve interstitials and runs a fallback chain across them. On each call,
 * SetActiveLocation filters and orders the registered providers. It uses the token list from
 * SetAdNetworks, which is saved in PlayerPrefs, and falls back to the location's list in mOptions.
 * Shows use the first provider with a ready ad, while caching starts at the first provider and
 * each failure callback moves on to the next. A cooldown, the global MayShowInterstitial switch
 * and a one-shot deny flag gate each show, and every successful show reshuffles the order by
 * weight.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections;
using System.Collections.Generic;
using P31;

public class AdsManager : MonoBehaviour {

    private static AdsManager msInstance;
    private IAdProvider mPrimaryAdProvider; // if this ad provider exists, all others are ignored (used on TV)

    private Dictionary<string, object> mOptions = Utils.CreateDictionary(new object[]{
        "defaultLocation", "Main",
        "networks", Utils.CreateDictionary(new object[]{}),
        "locations", Utils.CreateDictionary(new object[]{
            "Main", Utils.CreateDictionary(new object[]{
                "networks", Utils.CreateList("admob,chartboost")
            }),
        })
    });

    private Dictionary<string, IAdProvider> mAdProviders = new Dictionary<string, IAdProvider>();
    private Queue<System.Action> mActionQueue = new Queue<System.Action>();
    private List<IAdProvider> mActiveProviders = new List<IAdProvider>();
    /// <summary>
    /// Seconds of real time; each show, finish or DenyNextAd pushes the next allowed show this far
    /// ahead.
    /// </summary>
    private static float mMinAdInterval = 30.0f;

    private static bool msMayShowInterstital = false;

    private string mActiveLocation;
    /// <summary>
    /// Tokens from SetAdNetworks in order; ShuffleAdNetworks reads them as id,weight pairs such as
    /// "admob,3,inmobi,1", while SetActiveLocation looks every token up as a provider id, so weight
    /// tokens match no provider.
    /// </summary>
    private static string[] msActiveNetworks;
    private static bool msForceInMobi;

    public static AdsManager Instance { get { return msInstance; } }

    public static event System.Action onApplicationResume;

    public static bool InMobiForced { get { return msForceInMobi; } }

    /// <summary>
    /// Rebuilds mActiveProviders, the priority order used by every show and cache call; a null
    /// location means the default. If the only registered provider is the primary one, it is used
    /// alone. Otherwise a forced inmobi goes first and the rest follow in token order, with
    /// duplicates skipped. The location's list in mOptions is consulted only when this yields
    /// nothing.
    /// </summary>
    private void SetActiveLocation(string location) {
        if(location == null) {
            location = mOptions.GetString("defaultLocation", "Main");
        }
        mActiveLocation = location;
        mActiveProviders.Clear();
        if (mAdProviders.Count == 1 && mPrimaryAdProvider != null) {
            mActiveProviders.Add(mPrimaryAdProvider);
        }
        else if (msActiveNetworks != null) {
            if (msForceInMobi) {
                IAdProvider force_provider = null;
                if (mAdProviders.TryGetValue("inmobi", out force_provider)) {
                    mActiveProviders.Add(force_provider);
                }
            }
            for (int i = 0; i < msActiveNetworks.Length; ++i) {
                var id = msActiveNetworks[i];
                IAdProvider provider = null;
                if (mAdProviders.TryGetValue(id, out provider) && !mActiveProviders.Contains(provider)) {
                    mActiveProviders.Add(provider);
                }
            }
        }
        if (mActiveProviders.Count > 0) {
            return;
        }
        var activeNetworks = GetActiveNetworks();
        for(int i=0; i<activeNetworks.Count; ++i) {
            var id = activeNetworks[i].ToString();
            IAdProvider provider = null;
            if (mAdProviders.TryGetValue(id, out provider) && !mActiveProviders.Contains(provider)) {
                mActiveProviders.Add(provider);
            }
        }
    }

    private IList GetActiveNetworks() {
        return mOptions.GetDictionary("locations").GetDictionary(mActiveLocation).GetList("networks");
    }

    /// <summary>
    /// Returns the first provider, or the one after previous; a previous not in the list gives
    /// IndexOf -1 and so the first, and running past the end returns null, which ends the fallback
    /// chain.
    /// </summary>
    private IAdProvider GetPreferredNetwork(IAdProvider previous = null) {
        var index = 0;
        if(previous != null) {
            index = mActiveProviders.IndexOf(previous) + 1;
        }
        if(index < mActiveProviders.Count) {
            return mActiveProviders[index];
        }
        return null;
    }

    private static bool msNextAdDenied = false;
    /// <summary>
    /// Also restarts the cooldown; the flag is consumed by the first LoadAndShowInterstitial or
    /// untargeted ShowInterstitial that sees it.
    /// </summary>
    public static void DenyNextAd() {
        msNextAdDenied = true;
        mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
    }

    private bool _MayShowInterstitial() {
        return msMayShowInterstital && Time.realtimeSinceStartup >= mShowNextAdAfter;
    }

    /// <summary>
    /// Keyed by ProviderId, so a second provider with the same id replaces the first; Init gets
    /// that id's entry from the networks options.
    /// </summary>
    public void RegisterAdProvider(IAdProvider provider) {
        if(provider == null) {
            return;
        }
        var providerOptions = mOptions.GetDictionary("networks").GetDictionary(provider.ProviderId);
        mAdProviders[provider.ProviderId] = provider;
        provider.Init(this, providerOptions);
    }

    protected bool mFetchingInterstitial;
    private bool mShowAdWhenAvailable;
    protected static float mShowNextAdAfter = 0;
    /// <summary>
    /// Only the highest-priority provider is asked; later ones are tried through
    /// OnInterstitialFailedToCache. With onlyIfNetwork set, nothing happens unless that network is
    /// currently first.
    /// </summary>
    public void CacheInterstitial(string location, string onlyIfNetwork = null) {
        SetActiveLocation(location);
        var provider = GetPreferredNetwork();
        if(provider != null) {
            if(onlyIfNetwork != null && provider.ProviderId != onlyIfNetwork) {
                return;
            }
            mFetchingInterstitial = true;
            if (!provider.IsAdAvailable(mActiveLocation)) {
                provider.CacheInterstitial(mActiveLocation);
            }
            else {
                // ad is already cached:
                OnInterstitialCached(provider, mActiveLocation, true);
            }
        }
    }

    /// <summary>
    /// Shows at once if any provider has an ad ready, otherwise requests one to be cached and shown
    /// on arrival; a denied request, the cooldown or a legacy device stops it early.
    /// </summary>
    public void LoadAndShowInterstitial(string location) {
        if (msNextAdDenied) {
            msNextAdDenied = false;
            return;
        }
        SetActiveLocation(location);
        if (!_MayShowInterstitial()) {
            return;
        }
        if (ShowInterstitial(location)) {
            return;
        }
        if(GameSession.IsLegacyDevice()) {
            return;
        }
        // Set before caching because CacheInterstitial can call OnInterstitialCached synchronously
        // for an already available ad, and that callback shows only when this flag is set.
        mShowAdWhenAvailable = true;
        CacheInterstitial(location);
    }

    /// <summary>
    /// Returns whether an ad was shown. Passing onlyIfNetwork limits the search to that network and
    /// bypasses both the deny flag and the cooldown.
    /// </summary>
    public bool ShowInterstitial(string location, string onlyIfNetwork = null) {
        if (msNextAdDenied && onlyIfNetwork == null) {
            msNextAdDenied = false;
            return false;
        }
        if (!_MayShowInterstitial() && onlyIfNetwork == null) {
            return false;
        }
        SetActiveLocation(location);
        foreach (var provider in mActiveProviders) {
            if(onlyIfNetwork != null && provider.ProviderId != onlyIfNetwork) {
                continue;
            }
            if (provider.IsAdAvailable(location)) {
                if (provider.ShowInterstitial(location)) {
                    OnInterstitialShown(provider);
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsNetworkAdAvailable(string location, string network) {
        SetActiveLocation(location);
        foreach (var provider in mActiveProviders) {
            if (network != null && provider.ProviderId != network) {
                continue;
            }
            if (provider.IsAdAvailable(location)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Callbacks for another location are ignored, but a null location is accepted. A pending show
    /// runs only if showing is still allowed now, and the pending flag is cleared either way.
    /// </summary>
    public void OnInterstitialCached(IAdProvider provider, string location, bool preCached = false) {
        if(location != null && location != mActiveLocation) {
            Debug.Log("[AdsManager] OnInterstitialCached: Location mismatch: " + location);
            return;
        }
        mFetchingInterstitial = false;
        if (mShowAdWhenAvailable) {
            if (_MayShowInterstitial()) {
                if (provider.ShowInterstitial(mActiveLocation)) {
                    OnInterstitialShown(provider);
                }
            }
            mShowAdWhenAvailable = false;
        }
    }

    /// <summary>
    /// Example: with order admob, chartboost, an admob failure asks chartboost to cache. A
    /// chartboost failure then gets null from GetPreferredNetwork, and the pending state is
    /// dropped.
    /// </summary>
    public void OnInterstitialFailedToCache(IAdProvider provider, string location) {
        if (location != null && location != mActiveLocation) {
            Debug.Log("[AdsManager] OnInterstitialFailedToCache: Location mismatch: " + location);
            return;
        }
        var nextProvider = GetPreferredNetwork(provider);
        if (nextProvider != null) {
            if (!nextProvider.IsAdAvailable(mActiveLocation)) {
                nextProvider.CacheInterstitial(mActiveLocation);
            }
            else {
                // ad is already cached:
                OnInterstitialCached(nextProvider, mActiveLocation, true);
            }
        }
        else {
            mFetchingInterstitial = false;
            mShowAdWhenAvailable = false;
        }
    }

    /// <summary>
    /// Reshuffling here means the next ad may come from a different network, chosen by weight.
    /// </summary>
    private void OnInterstitialShown(IAdProvider provider) {
        mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
        mFetchingInterstitial = false;
        mShowAdWhenAvailable = false;
        ShuffleAdNetworks();
        AnalyticsProvider.CustomEvent("ad.shown", "provider", provider.ProviderId);
    }

    /// <summary>
    /// Restarts the cooldown from when the ad closed, not just from when it was shown.
    /// </summary>
    public void OnInterstitialFinished(IAdProvider provider) {
        mShowNextAdAfter = Time.realtimeSinceStartup + mMinAdInterval;
    }

    public static bool MayShowInterstitial {
        // Turning showing off also cancels a pending show-when-cached request; turning it on does
        // not revive one.
        set {
            msMayShowInterstital = value;
            if(msInstance != null) {
                msInstance.mShowAdWhenAvailable &= value;
            }
        }
        get {
            return msMayShowInterstital;
        }
    }

    /// <summary>
    /// Actions run later on the main thread in Update; the lock serialises access with enqueuing
    /// threads.
    /// </summary>
    public void QueueAction(System.Action action) {
        if(action == null) {
            return;
        }
        lock (mActionQueue) {
            mActionQueue.Enqueue(action);
        }
    }

    /// <summary>
    /// A null string clears the list so the mOptions location defaults apply. Inmobi is forced when
    /// force_inmobi is one of the last two tokens, e.g. "admob,2,force_inmobi,1". The raw string is
    /// reloaded by Awake.
    /// </summary>
    public static void SetAdNetworks(string str) {
        if(str == null) {
            msActiveNetworks = null;
            return;
        }
        msActiveNetworks = str.Split(',');
        msForceInMobi = false;
        if (msActiveNetworks.Length >= 2) {
            if (msActiveNetworks[msActiveNetworks.Length - 2] == "force_inmobi" || msActiveNetworks[msActiveNetworks.Length - 1] == "force_inmobi") {
                msForceInMobi = true;
            }
        }
        PlayerPrefs.SetString("AdNetworks", str);
    }

    // shuffle ad networks:
    private static void ShuffleAdNetworks() {
        // Weighted shuffle without replacement over id,weight pairs; an odd token count or an
        // unparsable weight leaves the order as is. For each slot, a random number below the
        // remaining total picks one of the remaining pairs, which is swapped in, and its weight is
        // removed. Example "a,1,b,3": total 4; rand 0 keeps a first, rand 1 to 3 reach b, giving
        // "b,3,a,1" with probability 3/4. The result is saved for the next launch.
        if (msActiveNetworks == null || msActiveNetworks.Length % 2 != 0) {
            return;
        }
        var totalWeight = 0;
        for (int i = 1; i < msActiveNetworks.Length; i+=2) {
            var weight = 0;
            if (!int.TryParse(msActiveNetworks[i], out weight)) {
                return;
            }
            totalWeight += weight;
        }
        for (int i = 0; i < msActiveNetworks.Length - 2; i += 2) {
            var rand = Random.Range(0, totalWeight);
            var current = 0;
            int index = i;
            for(int j = i; j < msActiveNetworks.Length; j += 2) {
                current += int.Parse(msActiveNetworks[j+1]);
                index = j;
                if(rand < current) {
                    break;
                }
            }
            if(index != i) {
                var str = msActiveNetworks[index];
                msActiveNetworks[index] = msActiveNetworks[i];
                msActiveNetworks[i] = str;

                str = msActiveNetworks[index+1];
                msActiveNetworks[index+1] = msActiveNetworks[i+1];
                msActiveNetworks[i+1] = str;
            }
            totalWeight -= int.Parse(msActiveNetworks[i+1]);
        }
        var s = string.Join(",", msActiveNetworks);
        PlayerPrefs.SetString("AdNetworks", s);
    }

    /// <summary>
    /// Only the first instance initialises; a later one returns without registering anything. With
    /// no saved list, the network list defaults to inmobi.
    /// </summary>
    private void Awake() {
        if(msInstance != null) { //already exists
            return;
        }

        msInstance = this;
        DontDestroyOnLoad(this);
        foreach (var id in StandInAdNetwork.Ids) RegisterAdProvider(new StandInAdNetwork(id));
        
        string networks = PlayerPrefs.GetString("AdNetworks", null);
        if(string.IsNullOrEmpty(networks)) {
            networks = "inmobi";
        }
        SetAdNetworks(networks);
    }

    /// <summary>
    /// Waits one frame, then pre-caches unless this is a first launch or upgrade, or a paying user
    /// without ForceAds set to 1.
    /// </summary>
    private IEnumerator Start() {
        yield return null;

        // pre-cache an interstitial on app launch for later use
        if (!GameSession.FirstLaunchOrUpgrade) {
            if (!PlayerData.Instance.PayingUser.Value || PlayerPrefs.GetInt("ForceAds", 0) == 1) {
                CacheInterstitial(null);
            }
        }
    }

    private void OnDestroy() {
        if (msInstance == this) {
            msInstance = null;
        }
    }

    private void OnApplicationPause(bool pause) {
        if (!pause && onApplicationResume != null) {
            onApplicationResume();
        }
    }

    /// <summary>
    /// Holds the lock while draining, so actions queued by running actions execute in the same
    /// frame, and other threads wait until the queue is empty.
    /// </summary>
    private void Update() {
        lock(mActionQueue) {
            while(mActionQueue.Count > 0) {
                var action = mActionQueue.Dequeue();
                action();
            }
        }
    }
}
