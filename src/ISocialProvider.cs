using System;

/// <summary>
/// A games service back end (sign-in, achievements, leaderboards) used by SocialManager.
/// </summary>
public interface ISocialProvider
{
	bool IsPlatformSupported();
	
	void Activate();
	
	/// <summary>
	/// Calls success with the signed-in user, or error when sign-in fails.
	/// </summary>
	void Authenticate(Action<SocialLocalUser> success, Action error, bool silently);
	
	bool IsAuthenticated();
	
	bool IsSignOutSupported();
	
	void SignOut();
	
	IObservable<bool> UnlockAchievement(SocialData.SocialId id);
	
	IObservable<bool> ReportScore(SocialData.SocialId id, long score);
	
	/// <summary>
	/// A null id shows all leaderboards.
	/// </summary>
	void ShowLeaderboard(SocialData.SocialId id);
}
