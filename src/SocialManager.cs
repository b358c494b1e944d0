/*
 * Wraps one social provider in a singleton that is created on first use and kept across scene
 * loads, and publishes the signed-in player as an observable stream. Awake picks and activates the
 * provider, and authentication, sign-out, achievements and leaderboards all forward to it.
 * Achievement and leaderboard ids are first looked up in the active game data's social table. If
 * any step of that lookup is missing, the caller gets an empty observable rather than an error.
 */
using System;
using UnityEngine;
using UniRx;

public class SocialManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to run Awake; any later instance destroys its own GameObject.
	/// </summary>
	private static SocialManager	msInstance = null;
	
	private ISocialProvider	mProvider = null;
	
	/// <summary>
	/// A BehaviorSubject, so late subscribers get the current user at once. It starts as
	/// SocialLocalUser.Empty and goes back to Empty after a sign-out.
	/// </summary>
	private BehaviorSubject<SocialLocalUser>	mLocalUser = new BehaviorSubject<SocialLocalUser>(SocialLocalUser.Empty);
	
	public static SocialManager Instance
	{
		get
		{
			// AddComponent on a new active GameObject runs Awake before it returns, so msInstance
			// is already assigned when it is returned below.
			Activate();
			return msInstance;
		}
	}
	
	public static void Activate()
	{
		if (msInstance == null)
		{
			GameObject pGo = new GameObject("SocialManager");
			pGo.AddComponent<SocialManager>();
		}
	}
	
	public IObservable<SocialLocalUser>	localUser	{ get { return mLocalUser; } }
	
	void Awake()
	{ 
		// Singleton instantiation
		if (msInstance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		
		DontDestroyOnLoad(this);
		msInstance = this;
		
		// Setup social provider
		mProvider = new SocialProviderGoogle();
		if (mProvider == null)
		{
			mProvider = new SocialProviderNull();
		}
		mProvider.Activate();
	}
	
	public void Authenticate(Action<bool> callback, bool silently = false)
	{
		// An already authenticated player reports true without pushing anything to localUser.
		// Otherwise a successful provider login pushes the new user first and then calls the
		// callback.
		if (mProvider.IsAuthenticated())
		{
			if (callback != null)
				callback(true);
			return;
		}
		
		mProvider.Authenticate(
		(SocialLocalUser localUser) => {
			mLocalUser.OnNext(localUser);
			if (callback != null)
				callback(true);
		},
		() => {
			if (callback != null)
				callback(false);
		},
		silently);
	}
	
	public bool		platformSupported	{ get { return mProvider.IsPlatformSupported(); } }
	public bool		authenticated		{ get { return mProvider.IsAuthenticated(); } }
	
	public void Authenticate(bool silently = false)
	{
		Authenticate(null, silently);
	}
	
	public bool		signOutSupported	{ get { return mProvider.IsSignOutSupported(); } }
	
	public void SignOut()
	{
		// Does nothing when the provider cannot sign out or nobody is signed in, so localUser is
		// reset only after a real sign-out.
		if (!mProvider.IsSignOutSupported() ||
			!mProvider.IsAuthenticated())
		{
			return;
		}
		
		mProvider.SignOut();
		mLocalUser.OnNext(SocialLocalUser.Empty);
	}
	
	public IObservable<bool> UnlockAchievement(string achievementId)
	{
		if ((GameDataManager.Active == null) ||
			(GameDataManager.Active.socialData == null))
		{
			return Observable.Empty<bool>();
		}
		
		SocialData.SocialId id = GameDataManager.Active.socialData.GetAchievement(achievementId);
		if (id == null)
		{
			return Observable.Empty<bool>();
		}
		
		return mProvider.UnlockAchievement(id);
	}
	
	public IObservable<bool> ReportScore(string leaderboardId, long score)
	{
		if ((GameDataManager.Active == null) ||
			(GameDataManager.Active.socialData == null))
		{
			return Observable.Empty<bool>();
		}
		
		SocialData.SocialId id = GameDataManager.Active.socialData.GetLeaderboard(leaderboardId);
		if (id == null)
		{
			return Observable.Empty<bool>();
		}
		
		return mProvider.ReportScore(id, score);
	}
	
	public void ShowLeaderboard(string leaderboardId)
	{
		if ((GameDataManager.Active == null) ||
			(GameDataManager.Active.socialData == null))
		{
			return;
		}
		
		// The id may be null here. The Google provider then shows the list of all leaderboards.
		SocialData.SocialId id = GameDataManager.Active.socialData.GetLeaderboard(leaderboardId);
		
		// Authentication runs first, and is a no-op if already signed in. The leaderboard is
		// opened from inside its callback.
		Authenticate(
		(bool success) => {
			mProvider.ShowLeaderboard(id);
		});
	}
}
