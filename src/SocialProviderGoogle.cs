/*
 * Adapts the Google Play Games platform to ISocialProvider. Activate configures the platform once,
 * with saved games enabled. Authentication and sign-out pass straight through. Achievement and
 * score reports are wrapped in AsyncSubjects that emit the platform callback's single result.
 * Achievement unlocks are also recorded per player in PlayerPrefs, so a repeat unlock skips the
 * platform call.
 */
using System;
using System.Text;
using UnityEngine;
using UniRx;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

public class SocialProviderGoogle : ISocialProvider
{
	/// <summary>
	/// Prefix for the PlayerPrefs keys that record which player last unlocked each achievement.
	/// Each key is this prefix plus the Google achievement id.
	/// </summary>
	public static readonly string ksPlayerPrefsPrefix = "gpg.";
	
	/// <summary>
	/// Guards Activate so the platform is initialized only once per provider instance.
	/// </summary>
	private	bool	mActive	= false;
	
	public bool IsPlatformSupported()
	{
		return true;
	}
	
	public void Activate()
	{
		if (mActive)
		{
			return;
		}
		
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
			.Build();
		
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();
		
		mActive = true;
	}
	
	public void Authenticate(System.Action<SocialLocalUser> success, System.Action error, bool silently)
	{
		PlayGamesPlatform.Instance.Authenticate(
		(bool ok) => 
		{
			if (ok)
			{
				// Wraps the platform's local user so callers get the same SocialLocalUser type
				// from every provider.
				success(new SocialLocalUser(PlayGamesPlatform.Instance.localUser));
			}
			else
			{
				error();
			}
		}, 
		silently);
	}
	
	public bool IsAuthenticated()
	{
		return PlayGamesPlatform.Instance.IsAuthenticated();
	}
	
	public bool IsSignOutSupported()
	{
		return true;
	}
	
	public void SignOut()
	{
		PlayGamesPlatform.Instance.SignOut();
	}
	
	public IObservable<bool> UnlockAchievement(SocialData.SocialId id)
	{
		// A missing Google id means the achievement has no mapping on this platform, so the result
		// completes without a value. This differs from the unauthenticated case, which emits
		// false.
		if ((id == null) || String.IsNullOrEmpty(id.gpgId))
		{
			return Observable.Empty<bool>();
		}
		
		if (!IsAuthenticated())
		{
			// don't react unless authenticated
			return Observable.Return(false);
		}
		
		// Only report an achievement if we haven't reported it with this player before
		string 		prefsKey = ksPlayerPrefsPrefix + id.gpgId;
		// The stored value is a player id. If "gpg." plus the achievement id already holds the
		// current player's id, true is returned at once; a different player's id leads to a fresh
		// report.
		if (PlayerPrefs.GetString(prefsKey) == PlayGamesPlatform.Instance.localUser.id)
		{
			return Observable.Return(true);
		}
		
		// The AsyncSubject keeps the single result and replays it to anyone who subscribes after
		// the callback has fired.
		var		pResult = new AsyncSubject<bool>();
		PlayGamesPlatform.Instance.ReportProgress(
			id.gpgId, 
			100, // Report 100% done
			(bool success) => {
				if (success)
				{
					// Recorded only on success, so a failed report is retried on the next call.
					PlayerPrefs.SetString(prefsKey, PlayGamesPlatform.Instance.localUser.id);
				}
				
				pResult.OnNext(success);
				pResult.OnCompleted();
			});
		
		return pResult;
	}
	
	public IObservable<bool> ReportScore(SocialData.SocialId id, long score)
	{
		if ((id == null) || String.IsNullOrEmpty(id.gpgId))
		{
			return Observable.Empty<bool>();
		}
		
		if (!IsAuthenticated())
		{
			// don't report unless authenticated
			return Observable.Return(false);
		}
		
		var		pResult = new AsyncSubject<bool>();
		PlayGamesPlatform.Instance.ReportScore(
			score, 
			id.gpgId, 
			(bool success) => {
				pResult.OnNext(success);
				pResult.OnCompleted();
			});
		
		return pResult;
	}
	
	public void ShowLeaderboard(SocialData.SocialId id)
	{
		// A missing or empty id opens the overview of all leaderboards instead of a single one.
		if ((id == null) || string.IsNullOrEmpty(id.gpgId))
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
			return;
		}
		
		PlayGamesPlatform.Instance.ShowLeaderboardUI(id.gpgId);
	}
}
