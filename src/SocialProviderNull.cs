/*
 * Fallback provider for platforms without social support. Every query returns false, Authenticate
 * fails immediately through its error callback, and reports complete empty without emitting.
 */
using System;
using UnityEngine;
using UniRx;

public class SocialProviderNull : ISocialProvider
{
	public bool IsPlatformSupported()
	{
		return false;
	}
	
	public void Activate()
	{
		// do nothing
	}
	
	public void Authenticate(Action<SocialLocalUser> success, Action error, bool silently)
	{
		// Called synchronously, so SocialManager's callback receives false before Authenticate
		// returns.
		error();
	}
	
	public bool IsAuthenticated()
	{
		return false;
	}
	
	public bool IsSignOutSupported()
	{
		return false;
	}
	
	public void SignOut()
	{
		// do nothing
	}
	
	public IObservable<bool> UnlockAchievement(SocialData.SocialId id)
	{
		return Observable.Empty<bool>();
	}
	
	public IObservable<bool> ReportScore(SocialData.SocialId id, long score)
	{
		return Observable.Empty<bool>();
	}
	
	public void ShowLeaderboard(SocialData.SocialId id)
	{
		// do nothing
	}
}
