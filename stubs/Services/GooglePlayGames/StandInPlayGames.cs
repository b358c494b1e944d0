// Host side of the stand-in Play Games service (not part of the plug-in): the test player, the sign-in flag file, saved-games folder, and what was reported.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GooglePlayGames
{
  public static class StandInPlayGames
  {
    /// <summary>Id of the fixed local test player that every sign-in gives.</summary>
    public const string PlayerId = "g00000000000000000001";

    /// <summary>Name of the fixed local test player.</summary>
    public const string PlayerName = "Test Player";

    /// <summary>File under Application.persistentDataPath that marks an earlier interactive sign-in.</summary>
    public const string SignInFlagFile = "gpg-signed-in";

    public sealed class ReportedScore
    {
      internal ReportedScore(string leaderboard, long score)
      {
        Leaderboard = leaderboard;
        Score = score;
      }

      public string Leaderboard { get; private set; }
      public long Score { get; private set; }
    }

    static string sSavedGamesFolder;
    static string sSignedInFolder;
    static readonly Dictionary<string, double> sAchievements = new Dictionary<string, double>();
    static readonly List<ReportedScore> sScores = new List<ReportedScore>();
    static readonly List<string> sOpenedLeaderboards = new List<string>();

    /// <summary>
    /// Folder of the saved games (one file per name). Default:
    /// Path.Combine(Application.persistentDataPath, "..", "gpg-saved-games"), so data folders side by
    /// side (two "devices") share it. Set null to go back to the default.
    /// </summary>
    public static string SavedGamesFolder
    {
      get
      {
        if (sSavedGamesFolder != null)
        {
          return sSavedGamesFolder;
        }
        return Path.GetFullPath(Path.Combine(Application.persistentDataPath, "..", "gpg-saved-games"));
      }
      set { sSavedGamesFolder = value; }
    }

    /// <summary>Highest progress reported per achievement id while signed in.</summary>
    public static IReadOnlyDictionary<string, double> Achievements { get { return sAchievements; } }

    /// <summary>Scores reported while signed in, in order.</summary>
    public static IReadOnlyList<ReportedScore> Scores { get { return sScores; } }

    /// <summary>Leaderboards opened while signed in, in order; "" stands for the list of all leaderboards.</summary>
    public static IReadOnlyList<string> OpenedLeaderboards { get { return sOpenedLeaderboards; } }

    /// <summary>
    /// Ends the session in memory (as an app restart does: a silent sign-in is needed again) and
    /// forgets the reports, the folder setting, PlayGamesPlatform.Instance and Social.Active. Files
    /// (sign-in flag, saved games) stay.
    /// </summary>
    public static void Reset()
    {
      sSignedInFolder = null;
      sSavedGamesFolder = null;
      sAchievements.Clear();
      sScores.Clear();
      sOpenedLeaderboards.Clear();
      PlayGamesPlatform.ResetInstance();
      Social.ResetToDefault();
    }

    /// <summary>True while the test player is signed in on the current data folder.</summary>
    internal static bool SignedIn
    {
      get { return sSignedInFolder != null && sSignedInFolder == CurrentDataFolder(); }
    }

    internal static bool SignIn(bool silent)
    {
      if (SignedIn)
      {
        return true;
      }
      string flag = Path.Combine(CurrentDataFolder(), SignInFlagFile);
      if (silent)
      {
        if (!File.Exists(flag))
        {
          return false;
        }
      }
      else
      {
        File.WriteAllText(flag, PlayerId);
      }
      sSignedInFolder = CurrentDataFolder();
      return true;
    }

    internal static void SignOut()
    {
      sSignedInFolder = null;
      string flag = Path.Combine(CurrentDataFolder(), SignInFlagFile);
      if (File.Exists(flag))
      {
        File.Delete(flag);
      }
    }

    internal static bool RecordProgress(string achievementId, double progress)
    {
      if (!SignedIn || string.IsNullOrEmpty(achievementId))
      {
        return false;
      }
      double old;
      if (!sAchievements.TryGetValue(achievementId, out old) || progress > old)
      {
        sAchievements[achievementId] = progress;
        if (progress >= 100.0 && old < 100.0)
        {
          Debug.Log("[PlayGames] achievement " + achievementId + " unlocked");
        }
      }
      return true;
    }

    internal static bool RecordScore(string leaderboard, long score)
    {
      if (!SignedIn || string.IsNullOrEmpty(leaderboard))
      {
        return false;
      }
      sScores.Add(new ReportedScore(leaderboard, score));
      Debug.Log("[PlayGames] score " + score + " posted to leaderboard " + leaderboard);
      return true;
    }

    internal static void RecordLeaderboardOpened(string leaderboard)
    {
      // As with the real plug-in, the UI does not open for a player who is not signed in.
      if (!SignedIn)
      {
        Debug.Log("[PlayGames] ShowLeaderboardUI: not signed in");
        return;
      }
      sOpenedLeaderboards.Add(leaderboard ?? "");
    }

    static string CurrentDataFolder()
    {
      return Path.GetFullPath(Application.persistentDataPath);
    }
  }
}
