// Stand-in for GooglePlayGames.PlayGamesPlatform: sign-in of a fixed local test player, achievements, scores, leaderboard UI and saved games kept by StandInPlayGames.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
  public class PlayGamesPlatform : ISocialPlatform
  {
    static PlayGamesPlatform sInstance;

    readonly PlayGamesClientConfiguration mConfiguration;
    readonly PlayGamesLocalUser mLocalUser;
    readonly StandInSavedGameClient mSavedGameClient = new StandInSavedGameClient();

    PlayGamesPlatform(PlayGamesClientConfiguration configuration)
    {
      mConfiguration = configuration;
      mLocalUser = new PlayGamesLocalUser(this);
    }

    public static PlayGamesPlatform Instance
    {
      get
      {
        if (sInstance == null)
        {
          sInstance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
        }
        return sInstance;
      }
    }

    public static void InitializeInstance(PlayGamesClientConfiguration configuration)
    {
      sInstance = new PlayGamesPlatform(configuration);
    }

    /// <summary>Makes this platform Social.Active.</summary>
    public static PlayGamesPlatform Activate()
    {
      Social.Active = Instance;
      return Instance;
    }

    internal static void ResetInstance()
    {
      sInstance = null;
    }

    public ILocalUser localUser { get { return mLocalUser; } }

    /// <summary>The saved-game client, or null when the configuration did not enable saved games.</summary>
    public ISavedGameClient SavedGame { get { return mConfiguration.EnableSavedGames ? mSavedGameClient : null; } }

    /// <summary>
    /// Interactive: signs the test player in and remembers that on this data folder. Silent: signs
    /// in only if an earlier sign-in on this data folder was not signed out. The callback runs at once.
    /// </summary>
    public void Authenticate(Action<bool> callback, bool silent)
    {
      bool ok = StandInPlayGames.SignIn(silent);
      if (callback != null)
      {
        callback(ok);
      }
    }

    public bool IsAuthenticated()
    {
      return StandInPlayGames.SignedIn;
    }

    public void SignOut()
    {
      StandInPlayGames.SignOut();
    }

    public void ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
      bool ok = StandInPlayGames.RecordProgress(achievementID, progress);
      if (callback != null)
      {
        callback(ok);
      }
    }

    public void ReportScore(long score, string board, Action<bool> callback)
    {
      bool ok = StandInPlayGames.RecordScore(board, score);
      if (callback != null)
      {
        callback(ok);
      }
    }

    public void ShowLeaderboardUI()
    {
      StandInPlayGames.RecordLeaderboardOpened(null);
    }

    public void ShowLeaderboardUI(string leaderboardId)
    {
      StandInPlayGames.RecordLeaderboardOpened(leaderboardId);
    }
  }
}
