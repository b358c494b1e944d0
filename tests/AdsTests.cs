using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Fabric.Answers;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Interstitials (AdsManager with the ad-network stand-ins), the rewarded-video offers after and
/// before a run (Unity Ads stand-in), the remote config in the .vars file, and analytics.
/// </summary>
public class AdsTests
{
  /// <summary>A start is a new app process on the data folder (a new one when null).</summary>
  static TestGame Launch(string dataFolder = null) { return new TestGame(dataFolder); }

  /// <summary>
  /// The first start makes the install id (and, with the remote config, the example's sample .vars
  /// file is saved for it); the app quits; the second start is up to the menu.
  /// </summary>
  static TestGame SecondStart(bool withRemoteConfig)
  {
    TestGame first = Launch();
    first.StartToMenu();
    Assert.True(EngineHost.RunUntil(() => GameSession.InitializationCompleted, 10));
    if (withRemoteConfig) Assert.True(Example.RemoteConfig.SaveSample());
    EngineHost.Quit();
    TestGame second = Launch(first.DataFolder);
    second.StartToMenu();
    return second;
  }

  static string VarsFile { get { return Path.Combine(BundleVersionBindings.FilesDir, GameSession.InstallId + ".vars"); } }

  /// <summary>The player's car crashes; frames run until the run is over.</summary>
  static void CrashToGameOver()
  {
    PlayerCar.active.car.Crash(10.0f);
    Assert.True(EngineHost.RunUntil(() => GameSceneManager.GameOver, 600), "game over");
  }

  /// <summary>The game-over screen is up with its Play button selected.</summary>
  static bool GameOverScreenShown
  {
    get { return EngineHost.RunUntil(() => GameOverMenu.Active.visible && EventSystem.current.currentSelectedGameObject == GameOverMenu.Active.firstSelectedButton, 300); }
  }

  static void Click(Transform parent, string path)
  {
    parent.Find(path).GetComponent<Button>().onClick.Invoke();
  }

  /// <summary>Play on the game-over screen; true when the new run is playing.</summary>
  static bool PlayAgain()
  {
    GameSceneManager old = GameSceneManager.Active;
    Click(GameOverMenu.Active.canvas.transform, "Content/Play");
    return EngineHost.RunUntil(() => GameSceneManager.Active != null && GameSceneManager.Active != old
      && GameSceneManager.Active.StateMachine.CurrentState == GameState.Playing, 600);
  }

  static Transform TVPanel { get { return ScreenManager.Active.transform.Find("TV-Panel"); } }

  static int Shown(string network) { return StandInAdNetwork.Get(network).Shown; }

  static int AllShown { get { return StandInAdNetwork.Ids.Sum(Shown); } }

  /// <summary>One frame that lasts this many seconds of real time.</summary>
  static void Wait(float seconds)
  {
    float step = EngineHost.FrameStep;
    EngineHost.FrameStep = seconds;
    EngineHost.Frame();
    EngineHost.FrameStep = step;
  }

  static bool Sent(string name, string key = null, object value = null)
  {
    return StandInAnalytics.Events.Any(e => e.Name == name && (key == null || Equals(e.Parameters[key], value)));
  }

  // ------------------------------------------------------------ jobs

  [Fact]
  public void AnInterstitialIsCachedAtLaunchAndShownWhenThePlayerGoesBackToTheMenu()
  {
    using (var game = SecondStart(false))
    {
      // AdsManager reads the network list from PlayerPrefs; a fresh install's is "inmobi". At a
      // later launch of a player who has not paid, it caches an ad there.
      Assert.Equal("inmobi", PlayerPrefs.GetString("AdNetworks"));
      Assert.True(EngineHost.RunUntil(() => AdsManager.Instance.IsNetworkAdAvailable(null, "inmobi"), 10));

      game.StartRun();
      CrashToGameOver();
      Assert.True(GameOverScreenShown);
      Assert.Equal(0, AllShown);

      // Back: the game-over screen allows an interstitial and the menu shows it.
      Click(GameOverMenu.Active.canvas.transform, "Content/Back");
      Assert.True(EngineHost.RunUntil(() => AllShown > 0, 300), "an ad in the menu");
      Assert.Null(GameSceneManager.Active);
      Assert.Equal(1, Shown("inmobi"));
      Assert.True(Sent("ad.shown", "provider", "inmobi"));
    }
  }

  [Fact]
  public void AtGameOverAWatchedVideoCreditsTheCoinRewardAndTheGameOverScreenFollows()
  {
    using (var game = SecondStart(true))
    {
      game.StartRun();
      CrashToGameOver();

      // RewardedVideoController offers the remote config's coin reward on the TV-Panel.
      Assert.True(TVPanel.gameObject.activeSelf);
      Assert.Equal("250", TVPanel.Find("RewardAmount").GetComponent<Text>().text);
      Assert.False(GameOverMenu.Active.visible);
      long coins = PlayerData.Instance.Coins.TotalValue;

      // Watch closes the panel; the video's result comes once it has played.
      Click(TVPanel, "Watch");
      Assert.Equal(new[] { GameScene.ksRewardedVideoPlacement }, StandInAds.Shown);
      Assert.True(GameOverScreenShown);
      Assert.Equal(coins + 250, PlayerData.Instance.Coins.TotalValue);
      Assert.Equal(new[] { "reward.offered", "reward.shown", "reward.completed" }, StandInAnalytics.Events.Select(e => e.Name).Where(n => n.StartsWith("reward.")));
      Assert.True(Sent("reward.offered", "location", "postgame") && Sent("reward.completed", "type", "coins"));
      Assert.True(EngineHost.RunUntil(() => !TVPanel.gameObject.activeSelf, 300), "the TV-Panel closes");

      // A run past the coin reward's limit (50 coins) is offered the dynamite reward instead.
      StandInAds.SetNextResult(ShowResult.Failed);
      Assert.True(PlayAgain());
      StandInAds.SetNextResult(ShowResult.Finished);
      PlayerCar.active.coinsCollected = 51;
      CrashToGameOver();
      Assert.Equal("3", TVPanel.Find("RewardAmount").GetComponent<Text>().text);
      long dynamite = PlayerData.Instance.Dynamite.TotalValue;
      Click(TVPanel, "Watch");
      Assert.True(GameOverScreenShown);
      Assert.Equal(dynamite + 3, PlayerData.Instance.Dynamite.TotalValue);
    }
  }

  [Fact]
  public void AWatchedTestDriveVideoPutsThePlayerInTheOfferedCarForTheNextRun()
  {
    using (var game = SecondStart(true))
    {
      string ownCar = game.StartRun().modelName;
      StandInAds.SetNextResult(ShowResult.Failed);
      CrashToGameOver();
      Assert.True(GameOverScreenShown);

      // Play: with a video ready, the game-over screen offers a locked car instead of a new run.
      StandInAds.SetNextResult(ShowResult.Finished);
      Click(GameOverMenu.Active.canvas.transform, "Content/Play");
      Transform offer = GameOverMenu.Active.canvas.transform.Find("TVOfferTryCar");
      Assert.True(offer.gameObject.activeSelf);
      Assert.Equal("Watch a video and drive this car in your next run!", offer.Find("Promo/PromoText1").GetComponent<TMPro.TextMeshProUGUI>().text);

      Click(offer, "TV");
      EngineHost.Frames(2);
      Assert.True(offer == null, "the offer closes");
      string model = PlayerData.Instance.TestDrive.Value;
      Assert.False(string.IsNullOrEmpty(model));
      Assert.NotEqual(ownCar, model);

      Assert.True(PlayAgain());
      Assert.Equal(model, PlayerCar.active.modelName);

      // The video denied the next interstitial: back in the menu, none is shown.
      StandInAds.SetNextResult(ShowResult.Failed);
      CrashToGameOver();
      Assert.True(GameOverScreenShown);
      Click(GameOverMenu.Active.canvas.transform, "Content/Back");
      Assert.True(EngineHost.RunUntil(() => GameSceneManager.Active == null && MainMenu.Instance != null, 300));
      EngineHost.Frames(30);
      Assert.Equal(0, AllShown);

      // The test drive was for one run.
      Assert.Equal(ownCar, game.StartRun().modelName);
    }
  }

  [Fact]
  public void TheVarsFileSwitchesTheOffersOnWithTheRewardConstantsAndServerTextsItHolds()
  {
    using (var game = SecondStart(true))
    {
      // GameSession read <FilesDir>/<installId>.vars: its "rv" block, and its "Strings" block
      // over the bundled texts.
      Assert.True(RewardConstants.rewardsEnabled);
      Assert.Equal(250, RewardConstants.coinRewardAmount);
      Assert.Equal(60.0, RewardConstants.minTimeBetweenVideoRewardsDenial);
      Assert.Equal(0, RewardConstants.minRunsBetweenTestDrive);
      Assert.Equal("Watch a video and drive this car in your next run!", "TVOffersCarText".l("Offers"));

      // Once saved (as a run's end or an unlock synchronizes), the next start keeps them without the file.
      PlayerData.Instance.Synchronize();
      File.Delete(VarsFile);
      EngineHost.Quit();
      Launch(game.DataFolder).StartToMenu();
      Assert.True(RewardConstants.rewardsEnabled);
      Assert.Equal(250, RewardConstants.coinRewardAmount);
    }
  }

  [Fact]
  public void ARunReportsTheLaunchItsStartAndItsEndToUnityAnalyticsAndAnswers()
  {
    using (var game = Launch())
    {
      Answers.LoggedEvent before = Answers.Events.LastOrDefault();
      game.StartToMenu();
      game.StartRun();
      Assert.True(Sent("game.launch"));
      Assert.True(Sent("game.start", "level", "default") && Sent("game.start", "car", PlayerCar.active.modelName));

      CrashToGameOver();
      Assert.True(Sent("game.end", "success", true));
      Answers.LoggedEvent[] logged = Answers.Events.SkipWhile(e => before != null && e != before).Skip(before != null ? 1 : 0).ToArray();
      Assert.Contains(logged, e => e.Kind == "Custom" && e.Name == "game.launch");
      Assert.Contains(logged, e => e.Kind == "LevelStart" && e.Name == "default");
      Assert.Contains(logged, e => e.Kind == "LevelEnd" && e.Score == PlayerCar.active.car.BahnPosition);
    }
  }

  // ------------------------------------------------------------ rules

  [Fact]
  public void AdsAreThirtySecondsOfRealTimeApartAndADeniedAdIsSkippedOnce()
  {
    using (var game = Launch())
    {
      // The menu's request (as after the game-over screen): fetched, then shown when it comes.
      game.StartToMenu();
      AdsManager ads = AdsManager.Instance;
      GameScene.MayShowInterstitial = true;
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Assert.Equal(1, AllShown);

      // The next one only 30 s of real time after it.
      Wait(29.0f);
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Assert.Equal(1, AllShown);
      Wait(1.0f);
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Assert.Equal(2, AllShown);

      // A denial uses up the next request and starts the 30 s again.
      Wait(31.0f);
      AdsManager.DenyNextAd();
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Wait(20.0f);
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Assert.Equal(2, AllShown);
      Wait(10.0f);
      ads.LoadAndShowInterstitial(null);
      EngineHost.Frame();
      Assert.Equal(3, AllShown);
    }
  }

  [Fact]
  public void APayingPlayerGetsNoAdCachedAtLaunchUnlessAdsAreForced()
  {
    using (var game = Launch())
    {
      // Bought something: a later launch caches no ad, unless PlayerPrefs ForceAds says so.
      game.StartToMenu();
      PlayerData.Instance.PayingUser.Value = true;
      PlayerData.Instance.Synchronize();
      EngineHost.Quit();
      Launch(game.DataFolder).StartToMenu();
      EngineHost.Frames(5);
      Assert.False(AdsManager.Instance.IsNetworkAdAvailable(null, null));

      PlayerPrefs.SetInt("ForceAds", 1);
      EngineHost.Quit();
      Launch(game.DataFolder).StartToMenu();
      Assert.True(EngineHost.RunUntil(() => AdsManager.Instance.IsNetworkAdAvailable(null, null), 10));
    }
  }

  [Fact]
  public void ANetworkThatFailsToCacheHandsOnToTheNextAndNoneLeftShowsNothing()
  {
    using (var game = Launch())
    {
      // The first network in the list has no ad: the next one is asked.
      PlayerPrefs.SetString("AdNetworks", "admob,3,inmobi,1");
      game.StartToMenu();
      StandInAdNetwork.Get("admob").HasFill = false;
      GameScene.CacheInterstitial();
      EngineHost.Frames(2);
      Assert.True(AdsManager.Instance.IsNetworkAdAvailable(null, "inmobi"));

      GameScene.MayShowInterstitial = true;
      AdsManager.Instance.LoadAndShowInterstitial(null);
      Assert.Equal(new[] { 0, 1 }, new[] { Shown("admob"), Shown("inmobi") });

      // None has an ad: the request ends without one.
      Wait(31.0f);
      StandInAdNetwork.Get("inmobi").HasFill = false;
      AdsManager.Instance.LoadAndShowInterstitial(null);
      EngineHost.Frames(3);
      Assert.Equal(new[] { 0, 1 }, new[] { Shown("admob"), Shown("inmobi") });
      Assert.False(AdsManager.Instance.IsNetworkAdAvailable(null, null));
    }
  }

  [Fact]
  public void AfterEachShowTheNetworkListIsReshuffledByWeight()
  {
    using (var game = Launch())
    {
      // Weights 3 and 1: after each show admob leads the list about three times in four.
      PlayerPrefs.SetString("AdNetworks", "admob,3,inmobi,1");
      game.StartToMenu();
      GameScene.MayShowInterstitial = true;
      int admobFirst = 0;
      for (int i = 0; i < 200; ++i)
      {
        Wait(31.0f);
        AdsManager.Instance.LoadAndShowInterstitial(null);
        EngineHost.Frame();
        if (PlayerPrefs.GetString("AdNetworks").StartsWith("admob,3,")) ++admobFirst;
      }
      Assert.Equal(200, AllShown);
      Assert.InRange(admobFirst, 135, 165);
    }
  }

  [Fact]
  public void AnUnfinishedVideoGivesNothingAndADeclinedOfferRestsTheOffersForTheDenialTime()
  {
    using (var game = SecondStart(true))
    {
      // A video skipped before its end: no coins, and the game-over screen comes all the same.
      game.StartRun();
      long coins = PlayerData.Instance.Coins.TotalValue;
      StandInAds.SetNextResult(ShowResult.Skipped);
      CrashToGameOver();
      Click(TVPanel, "Watch");
      Assert.True(GameOverScreenShown);
      Assert.Equal(coins, PlayerData.Instance.Coins.TotalValue);

      // Offered again (the sample has no offer cool-down); declined.
      StandInAds.SetNextResult(ShowResult.Failed);
      Assert.True(PlayAgain());
      StandInAds.SetNextResult(ShowResult.Finished);
      CrashToGameOver();
      coins = PlayerData.Instance.Coins.TotalValue;
      Click(TVPanel, "NoThanks");
      Assert.True(GameOverScreenShown);
      Assert.Equal(coins, PlayerData.Instance.Coins.TotalValue);

      // For the denial time (60 s): no offer before the next run nor after it, though a video is ready.
      Assert.True(PlayAgain());
      CrashToGameOver();
      Assert.False(TVPanel.gameObject.activeSelf);
      Assert.True(GameOverScreenShown);
    }
  }

  [Fact]
  public void AOneTimeEventIsSentOncePerPlayer()
  {
    using (var game = Launch())
    {
      // Once per id, also after a restart (PlayerPrefs "analytics.tutorial:1").
      game.StartToMenu();
      AnalyticsProvider.UniqueEvent("tutorial", "1");
      AnalyticsProvider.UniqueEvent("tutorial", "1");
      AnalyticsProvider.UniqueEvent("tutorial", "2");
      Assert.Equal(new object[] { "1", "2" }, StandInAnalytics.Events.Where(e => e.Name == "tutorial").Select(e => e.Parameters["id"]));

      EngineHost.Quit();
      Launch(game.DataFolder).StartToMenu();
      AnalyticsProvider.UniqueEvent("tutorial", "1");
      Assert.DoesNotContain(StandInAnalytics.Events, e => e.Name == "tutorial");
    }
  }
}
