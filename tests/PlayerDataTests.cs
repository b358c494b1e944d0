/*
 * Exercises PlayerData end to end by driving real game sessions through TestGame and EngineHost,
 * then asserting on the PlayerData singleton, the menu labels and the bytes saved under
 * PlayerPrefs "PlayerData". Another device is simulated by passing one session's saved bytes, or a
 * second PlayerDataContainer, to LoadFromBinary on the current container, which merges them into
 * the existing data rather than replacing it. Restarting on the same DataFolder models a new
 * launch that reloads what the last one saved. Several facts sleep 20 ms between writes so that
 * each side's changes are clearly older or newer when merged.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue 9: balances, statistics and values, save and load, merge of another device's save, reset
/// of the progress and the device id, each through the game's code on a temporary data folder.
/// </summary>
public class PlayerDataTests
{
  /// <summary>
  /// Two ids of one car in different colours; each is bought for 300 here, so one purchase from the
  /// starting 500 leaves 200.
  /// </summary>
  const string Red = "cars.coupe.colors.red", Blue = "cars.coupe.colors.blue";

  /// <summary>
  /// PlayerData.Instance is re-read on every access, so after a restart this yields whatever
  /// instance is then current.
  /// </summary>
  static PlayerData Data { get { return PlayerData.Instance; } }

  /// <summary>From the menu: Play, leave lanes 3 and 2 (the tutorial) and drive on until the crash.</summary>
  static PlayerCar PlayToCrash(TestGame game)
  {
    PlayerCar player = game.StartRun();
    // Presses are capped at ten, fifteen frames apart, so a car that never reaches lane 1 cannot
    // hang the test.
    for (int i = 0; i < 10 && player.car.Lane != 1; ++i)
    {
      Input.PressKey(KeyCode.LeftArrow);
      EngineHost.Frames(15);
    }
    // Once in lane 1 the car is not steered again, so the run goes on to a crash; the assert fails
    // the test if none comes within the limit.
    Assert.True(EngineHost.RunUntil(() => player.car.HasCrashed, 3000), "crashed");
    return player;
  }

  /// <summary>The wreck comes to rest and the run ends; the game over saves (PlayerData.Synchronize).</summary>
  static PlayerCar PlayToGameOver(TestGame game)
  {
    PlayerCar player = PlayToCrash(game);
    // The game-over save is what SavedData and the restarts in later facts read back.
    Assert.True(EngineHost.RunUntil(() => GameSceneManager.GameOver, 1500), "game over");
    return player;
  }

  /// <summary>
  /// Both counters are widened to long so the sum compares directly with the long TotalValue
  /// balances.
  /// </summary>
  static long Earned(PlayerCar player) { return (long)player.coinsCollected + (long)player.coinsEarned; }

  /// <summary>A new start of the app on a data folder.</summary>
  static TestGame Restart(string dataFolder) { return new TestGame(dataFolder); }

  /// <summary>What Synchronize left in PlayerPrefs "PlayerData": the bytes a cloud save carries.</summary>
  static byte[] SavedData() { return Convert.FromBase64String(PlayerPrefs.GetString("PlayerData")); }

  /// <summary>
  /// Throws if the active screen has no MainMenu/&lt;name&gt; label, because Find returns null
  /// before GetComponent is called.
  /// </summary>
  static string MenuText(string name)
  {
    return ScreenManager.Active.transform.Find("MainMenu/" + name).GetComponent<Text>().text;
  }

  static void ToMenu()
  {
    // Waits for the MainMenu object to exist and be active, not just for MainMenu.Instance, since
    // labels are read from that object.
    Assert.True(EngineHost.RunUntil(() => MainMenu.Instance != null && ScreenManager.Active != null
      && ScreenManager.Active.transform.Find("MainMenu") != null
      && ScreenManager.Active.transform.Find("MainMenu").gameObject.activeSelf, 600), "menu up");
    // The extra frames give the labels time to show current balances before MenuText reads them.
    EngineHost.Frames(2);
  }

  // ------------------------------------------------------------ 1. balances

  [Fact]
  public void CoinsAndDynamiteStartAt500And3_ARunCreditsCoins_TntDebitsDynamite_MenuLabelsFollow()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      EngineHost.Frames(2);
      Assert.Equal("500", MenuText("Coins"));
      Assert.Equal("3", MenuText("Dynamite"));
      // 500 - 300 = 200, and one frame later the Coins label shows it.
      Assert.True(Data.UnlockItemWithCoins(Red, 300));
      EngineHost.Frames(1);
      Assert.Equal("200", MenuText("Coins"));

      // After the crash Return fires the dynamite: three charges, then a fourth is refused.
      PlayerCar player = PlayToCrash(game);
      // Four presses against three charges: the fourth is refused, so the balance ends at 0 rather
      // than below it.
      for (int i = 0; i < 4; ++i)
      {
        Input.PressKey(KeyCode.Return);
        EngineHost.Frames(2);
      }
      Assert.Equal(0, Data.Dynamite.TotalValue);
      Assert.True(EngineHost.RunUntil(() => GameSceneManager.GameOver, 1500), "game over");
      Assert.True(Earned(player) > 0, "coins earned");
      // Run coins are credited on top of the 200 left after the purchase; with 52 earned the
      // balance is 252.
      Assert.Equal(200 + Earned(player), Data.Coins.TotalValue);

      Input.PressKey(KeyCode.Escape);
      ToMenu();
      Assert.Equal((200 + Earned(player)).ToString(), MenuText("Coins"));
      Assert.Equal("0", MenuText("Dynamite"));
    }
  }

  // ------------------------------------------------------------ 2. statistics and values

  [Fact]
  public void ARunCountsItsStatisticsInThisDevicesBucket_AndSetsTheBestCrash()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      PlayerCar player = PlayToGameOver(game);
      long damage = (long)player.damageCaused.Value;

      Assert.Equal(1, Data.GamesPlayed.TotalValue);
      // Single also proves that only one bucket holds credits, and it is keyed by this device's
      // id.
      PlayerStatistic.Bucket bucket = Data.GamesPlayed.buckets.Single(b => b.credits > 0);
      Assert.Equal(Data.container.deviceId, bucket.bucketId);
      Assert.Equal(Earned(player), Data.CoinsEarned.TotalValue);
      Assert.Equal(damage, Data.TotalCrashValue.TotalValue);
      Assert.True(damage > 0, "damage");
      // With one run, the best crash is that run's damage.
      Assert.Equal(damage, Data.BestCrash.ValueLong);
    }
  }

  [Fact]
  public void ValuesStartAtTheirDefaults_AndMergeByLatestMinimumOrMaximum()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      Assert.Equal(0.0, Data.BestCrash.Value);
      // The two values start at different defaults, 0 and -1.
      Assert.Equal(-1.0, Data.BestCrashSecret.Value);

      // A second copy of the data, as another device holds it; it is merged as a cloud save is.
      var other = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("OtherDevice"));
      // Values are paired across containers by name, so the other side's BestCrash is created with
      // the same key and the Maximum strategy.
      PlayerValue[] mine = { new PlayerValue(Data.container, "Last"), new PlayerValue(Data.container, "Low", 0, PlayerValue.SyncStrategy.Minimum), Data.BestCrash };
      PlayerValue[] theirs = { new PlayerValue(other, "Last"), new PlayerValue(other, "Low", 0, PlayerValue.SyncStrategy.Minimum), new PlayerValue(other, "BestCrash", 0, PlayerValue.SyncStrategy.Maximum) };
      foreach (PlayerValue v in mine) v.Value = 50;
      // Makes their writes of 30 newer than ours of 50: Last takes theirs, 30; Low takes the
      // minimum, 30; BestCrash takes the maximum, 50.
      Thread.Sleep(20);
      foreach (PlayerValue v in theirs) v.Value = 30;
      Data.container.LoadFromBinary(other.SaveToBinary());
      Assert.Equal(new[] { 30.0, 30.0, 50.0 }, mine.Select(v => v.Value));

      Thread.Sleep(20);
      // Now ours are newer: Last keeps 20, Low min(20, 30) = 20, BestCrash max(20, 30) = 30.
      foreach (PlayerValue v in mine) v.Value = 20;
      Data.container.LoadFromBinary(other.SaveToBinary());
      Assert.Equal(new[] { 20.0, 20.0, 30.0 }, mine.Select(v => v.Value));
    }
  }

  // ------------------------------------------------------------ 3. save and load

  [Fact]
  public void TheGameOverSavesTheData_AndANewStartLoadsTheSame()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      Assert.True(Data.UnlockItemWithCoins(Red, 300));
      // Values of number, bool, string and string-array kinds are set before the run, so the
      // game-over save carries each kind.
      Data.rv_cra.Value = 150;
      Data.PayingUser.Value = true;
      Data.Promote.Value = "cubara";
      Data.Promoted.Value = new[] { "cubara", "coupe" };
      PlayerCar player = PlayToGameOver(game);
      long coins = Data.Coins.TotalValue, earned = Data.CoinsEarned.TotalValue, best = Data.BestCrash.ValueLong;

      // Synchronize wrote the container, compressed, in Base64 to PlayerPrefs "PlayerData".
      string stream = Encoding.UTF8.GetString(CLZF2.Decompress(SavedData()));
      // The decompressed save is comma-separated text that starts with the data id and a ts field,
      // with the coin balance under b_coins.
      Assert.StartsWith("id," + Data.container.dataId + ",ts,", stream);
      Assert.Contains(",b_coins,", stream);

      using (var second = Restart(game.DataFolder))
      {
        second.StartToMenu();
        Assert.Equal(coins, Data.Coins.TotalValue);
        // Checks the saved balance itself: 500 start, minus 300 for the item, plus the run's
        // earnings.
        Assert.Equal(500 - 300 + Earned(player), coins);
        // No dynamite was fired in this run, so the count stays at its default 3.
        Assert.Equal(3, Data.Dynamite.TotalValue);
        Assert.Equal(1, Data.GamesPlayed.TotalValue);
        Assert.Equal(earned, Data.CoinsEarned.TotalValue);
        Assert.Equal(best, Data.BestCrash.ValueLong);
        Assert.True(Data.IsItemUnlocked(Red));
        Assert.Equal(150, Data.rv_cra.Value);
        Assert.True(Data.PayingUser.Value);
        Assert.Equal("cubara", Data.Promote.Value);
        Assert.Equal(new[] { "cubara", "coupe" }, Data.Promoted.Value);
      }
    }
  }

  // ------------------------------------------------------------ 4. merge with another device

  [Fact]
  public void ASaveFromAnotherDeviceMerges_StatisticsSumPerDevice_AndMergingItTwiceCountsOnce()
  {
    byte[] fromA;
    long earnedA;
    using (var a = new TestGame())
    {
      a.StartToMenu();
      earnedA = Earned(PlayToGameOver(a));
      // Taken before disposal, while A's PlayerPrefs still holds its save.
      fromA = SavedData();
    }
    using (var b = new TestGame())
    {
      b.StartToMenu();
      long earnedB = Earned(PlayToGameOver(b));
      // The same save is merged twice; the second pass must leave every total unchanged.
      for (int i = 0; i < 2; ++i)
      {
        Assert.True(Data.container.LoadFromBinary(fromA));
        Data.Synchronize();
        Assert.Equal(2, Data.GamesPlayed.TotalValue);
        // Each device keeps its own bucket, so two buckets of one credit each, not one bucket of
        // two.
        Assert.Equal(2, Data.GamesPlayed.buckets.Count(bucket => bucket.credits == 1));
        Assert.Equal(earnedA + earnedB, Data.CoinsEarned.TotalValue);
        // A's earnings reach B's balance too: with 40 and 52 earned, 500 + 92 = 592.
        Assert.Equal(500 + earnedA + earnedB, Data.Coins.TotalValue);
      }
    }
  }

  /// <summary>A first device buys the item and saves: its save, as a cloud save carries it.</summary>
  static byte[] AnotherDeviceBought(string item, long price)
  {
    using (var a = new TestGame())
    {
      a.StartToMenu();
      Assert.True(Data.UnlockItemWithCoins(item, price));
      // No run ends here, so Synchronize is called directly to write the save.
      Data.Synchronize();
      return SavedData();
    }
  }

  [Fact]
  public void MergedUnlocksThatOverspendTheBalanceAreRefundedNewestFirst()
  {
    byte[] fromA = AnotherDeviceBought(Red, 300);
    using (var b = new TestGame())
    {
      b.StartToMenu();
      // The sleep makes B's purchase of Blue newer than A's purchase of Red.
      Thread.Sleep(20);
      Assert.True(Data.UnlockItemWithCoins(Blue, 300));
      for (int i = 0; i < 2; ++i)
      {
        Data.container.LoadFromBinary(fromA);
        // Merged, the two purchases spend 600 of 500; the newest, Blue, is refunded, leaving 500 -
        // 300 = 200 with Red kept.
        Assert.Equal(200, Data.Coins.TotalValue);
        Assert.True(Data.IsItemUnlocked(Red));
        Assert.False(Data.IsItemUnlocked(Blue));
        // The transaction count stays three after the second merge of the same save as well.
        Assert.Equal(3, Data.container.allTransactions.Length);
      }
    }
  }

  [Fact]
  public void AnItemBoughtOnBothDevicesIsKeptOnceAndPaidOnce()
  {
    byte[] fromA = AnotherDeviceBought(Red, 300);
    using (var b = new TestGame())
    {
      b.StartToMenu();
      // Both devices bought Red; after the merge it is charged once, so 500 - 300 = 200.
      Assert.True(Data.UnlockItemWithCoins(Red, 300));
      Data.container.LoadFromBinary(fromA);
      Assert.True(Data.IsItemUnlocked(Red));
      Assert.Equal(200, Data.Coins.TotalValue);
    }
  }

  // ------------------------------------------------------------ 5. reset

  [Fact]
  public void TheGameResetSceneResetsAllValuesAndGoesToTheMenu_ANewStartKeepsTheReset()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      PlayToGameOver(game);
      Assert.True(Data.UnlockItemWithCoins(Red, 300));
      Data.PayingUser.Value = true;
      Data.Synchronize();
      // Captured after a run, a purchase and a flag, so it holds progress a merge could bring
      // back.
      byte[] beforeReset = SavedData();

      using (var second = Restart(game.DataFolder))
      {
        // Started by name as the example starts it: once scene 0 has reached the menu, with the
        // session's objects in place; the reset runs in the next frame.
        Example.Program.Start(GameResetScene.kSceneName);
        // Read right after the reset scene starts, before the reset runs in the next frame.
        string installId = Data.InstallId.Value;
        Assert.NotEmpty(installId);
        ToMenu();
        AssertReset();
        Assert.NotNull(TransitionManager.Instance);
        Assert.NotNull(EventSystem.current);
        // The reset clears the vault-backed install id too; reloading the player data restores it.
        Assert.Equal(installId, PlayerVault.GetString("InstallId"));

        // A save from before the reset (a cloud copy) merges without bringing the progress back.
        Data.container.LoadFromBinary(beforeReset);
        // The reset must hold even against a merge of older data.
        AssertReset();

        using (var third = Restart(game.DataFolder))
        {
          third.StartToMenu();
          AssertReset();
          // The install id outlives the reset and two restarts.
          Assert.Equal(installId, Data.InstallId.Value);
        }
      }
    }
  }

  /// <summary>
  /// Every check compares against the starting state: 500 coins, 3 dynamite, no games, no earnings,
  /// Red locked, not paying.
  /// </summary>
  static void AssertReset()
  {
    Assert.Equal(500, Data.Coins.TotalValue);
    Assert.Equal(3, Data.Dynamite.TotalValue);
    Assert.Equal(0, Data.GamesPlayed.TotalValue);
    Assert.Equal(0, Data.CoinsEarned.TotalValue);
    Assert.False(Data.IsItemUnlocked(Red));
    Assert.False(Data.PayingUser.Value);
  }

  // ------------------------------------------------------------ 6. device id

  [Fact]
  public void TheDeviceIdIsKeptPerInstall_AndRenewedWhenTheHardwareIdChanges()
  {
    // The hardware id is global state, so it is restored in the finally block even if an assert
    // fails.
    string hardware = SystemInfo.deviceUniqueIdentifier;
    try
    {
      using (var game = new TestGame())
      {
        game.StartToMenu();
        string id = DeviceManager.DeviceId;
        // The id is 32 characters, stored under PlayerPrefs "DeviceId" and used as the container's
        // device id.
        Assert.Equal(32, id.Length);
        Assert.Equal(id, PlayerPrefs.GetString("DeviceId"));
        Assert.Equal(id, Data.container.deviceId);
        Assert.True(Data.UnlockItemWithCoins(Red, 300));
        Data.Synchronize();

        // Restarts nest: each disposal deletes the shared folder.
        using (Restart(game.DataFolder))
        {
          // A restart on unchanged hardware keeps the same id.
          Assert.Equal(id, DeviceManager.DeviceId);
          // Only the launch after this change sees a new hardware id.
          SystemInfo.deviceUniqueIdentifier = "other-hardware";
          using (var third = Restart(game.DataFolder))
          {
            third.StartToMenu();
            Assert.NotEqual(id, DeviceManager.DeviceId);
            Assert.Equal(DeviceManager.DeviceId, Data.container.deviceId);
            // The progress saved under the old id still loads under the new one: 200 coins and Red
            // unlocked.
            Assert.Equal(200, Data.Coins.TotalValue);
            Assert.True(Data.IsItemUnlocked(Red));
          }
        }
      }
    }
    finally
    {
      SystemInfo.deviceUniqueIdentifier = hardware;
    }
  }
}
