using System;
using System.IO;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>
/// Sign-in, achievements, leaderboard and cloud save through SocialManager, PlayerData and the
/// Play Games stand-in (StandInPlayGames: one fixed test player, a sign-in flag file per data
/// folder, saved games in a folder beside the data folders).
/// </summary>
public class SocialTests
{
  /// <summary>The app quits (prefs are written) and starts again on the same data folder.</summary>
  static void Restart(TestGame game)
  {
    EngineHost.Quit();
    new TestGame(game.DataFolder).StartToMenu();
  }

  /// <summary>The app goes to the background for a while and comes back.</summary>
  static void Resume(float secondsAway)
  {
    EngineHost.SetApplicationPaused(true);
    float step = EngineHost.FrameStep;
    EngineHost.FrameStep = secondsAway;
    EngineHost.Frame();
    EngineHost.FrameStep = step;
    EngineHost.SetApplicationPaused(false);
  }

  static bool SignedInUser()
  {
    SocialLocalUser user = null;
    SocialManager.Instance.localUser.Subscribe(u => user = u);
    return user.authenticated;
  }

  [Fact]
  public void SignInIsInteractiveAtTheFirstLaunchThenSilentAndSignOutEmptiesTheUser()
  {
    using (var game = new TestGame())
    {
      // GameSession.Start: the first launch signs in interactively.
      game.StartToMenu();
      Assert.True(SocialManager.Instance.authenticated);
      Assert.True(SignedInUser());

      // A later launch signs in silently.
      Restart(game);
      Assert.True(SocialManager.Instance.authenticated);
      Assert.True(SignedInUser());

      SocialManager.Instance.SignOut();
      Assert.False(SocialManager.Instance.authenticated);
      Assert.False(SignedInUser());

      // After a sign-out the silent sign-in of the next launch fails.
      Restart(game);
      Assert.False(SocialManager.Instance.authenticated);
      Assert.False(SignedInUser());
      Assert.Empty(EngineHost.Exceptions);
    }

    // Unsupported platforms: the null provider refuses the sign-in.
    bool refused = false;
    new SocialProviderNull().Authenticate(user => Assert.Fail("signed in"), () => refused = true, false);
    Assert.True(refused);
  }

  [Fact]
  public void BuyingACarUnlocksItsAchievementOncePerPlayer()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      UnlockableCarInfo coupe = game.GameData.PlayerCars.FindObject("Coupe").unlockable;
      PlayerData.Instance.Coins.CreditAmount(coupe.price);
      // Unlockable.Unlock buys the car and synchronizes: the car's item id maps to its Play Games id.
      Assert.True(Unlockable.Unlock(coupe));
      Assert.Equal(100.0, StandInPlayGames.Achievements["ACH_CARS_COUPE"]);
      Assert.Equal(StandInPlayGames.PlayerId, PlayerPrefs.GetString("gpg.ACH_CARS_COUPE"));

      // The next launch synchronizes again on resume, but the player had it already: not sent again.
      Restart(game);
      Assert.True(SocialManager.Instance.authenticated);
      Assert.True(PlayerData.Instance.IsItemUnlocked("cars.coupe"));
      Resume(1.0f);
      Assert.Empty(StandInPlayGames.Achievements);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void ResumeResyncsCarAchievementsAtMostEvery90Seconds()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // Owned, not synchronized yet.
      Assert.True(PlayerData.Instance.UnlockItemWithCoins("cars.coupe", 0));
      // In the editor GameSession does not synchronize on resume: SocialManagerLegacy's sync runs alone.
      Application.isEditor = true;
      try
      {
        // Back within 90 s (real time) of the last sync (the launch): no sync; later it syncs.
        Resume(30.0f);
        Assert.Empty(StandInPlayGames.Achievements);
        Resume(60.0f);
        Assert.True(StandInPlayGames.Achievements.ContainsKey("ACH_CARS_COUPE"));
      }
      finally
      {
        Application.isEditor = false;
      }
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void GameOverPostsTheBestScoreAndShowLeaderboardSignsInFirst()
  {
    using (var game = new TestGame())
    {
      PlayerCar playerCar = game.StartRun();
      // Left into the oncoming lanes until the car hits a car.
      for (int i = 0; i < 100 && !playerCar.car.HasCrashed; i++)
      {
        Input.PressKey(KeyCode.LeftArrow);
        EngineHost.Frames(20);
      }
      Assert.True(playerCar.car.HasCrashed, "crashed");
      Assert.True(EngineHost.RunUntil(() => GameSceneManager.GameOver, 600), "game over");
      long best = (long)playerCar.damageCaused.Value;
      Assert.True(best > 0);
      var score = Assert.Single(StandInPlayGames.Scores);
      Assert.Equal("LB_BEST", score.Leaderboard);
      Assert.Equal(best, score.Score);

      SocialManager.Instance.SignOut();
      SocialManager.Instance.ShowLeaderboard("best");
      Assert.True(SocialManager.Instance.authenticated);
      Assert.Equal(new[] { "LB_BEST" }, StandInPlayGames.OpenedLeaderboards);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void ASecondDeviceMergesTheCloudSaveAndSavesItBack()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      Assert.True(PlayerData.Instance.UnlockItemWithCoins("cars.coupe", 0));
      // Synchronize saves locally and commits the local save to the saved game "CloudSave".
      PlayerData.Instance.Synchronize();
      string cloudFile = Path.Combine(StandInPlayGames.SavedGamesFolder, "CloudSave.sav");
      Assert.Equal(PlayerPrefs.GetString("PlayerData"), Convert.ToBase64String(File.ReadAllBytes(cloudFile)));

      // Another device (a data folder beside the first): its sign-in opens and reads the saved game.
      EngineHost.Quit();
      new TestGame(Path.Combine(game.Root, "device2")).StartToMenu();
      Assert.True(PlayerData.Instance.IsItemUnlocked("cars.coupe"));
      // The merged data is saved locally and back to the cloud.
      Assert.Equal(PlayerPrefs.GetString("PlayerData"), Convert.ToBase64String(File.ReadAllBytes(cloudFile)));
      Assert.Empty(EngineHost.Exceptions);
    }
  }
}
