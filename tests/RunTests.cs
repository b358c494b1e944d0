/*
 * Checks a run from start to game over. Run takes a TestGame from the menu into a run, optionally
 * past the tutorial, and returns once time runs. Helpers then place a car, a coin or input
 * relative to the player car; cars come from Autobahn.CreateCar and coins from the road part
 * covering the target position. Two tests open a new TestGame on the same data folder to check
 * what the first one saved.
 */
using System;
using System.Linq;
using Example;
using InControl;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A run (issue 6): start, drive, steer, crash, collect, game over and the HUD, through the example's
/// game scene. Traffic and coins that a test needs are put on the road as Autobahn puts them there.
/// </summary>
public class RunTests
{
  /// <summary>
  /// The six driving lanes; negative ids are oncoming. The product of two ids is above zero exactly
  /// when both lanes run the same way, which the drive test uses.
  /// </summary>
  static readonly int[] ksLanes = { -3, -2, -1, 1, 2, 3 };

  /// <summary>From the menu into a run, until time runs. A player with recorded game time skips the tutorial.</summary>
  static PlayerCar Run(TestGame game, bool tutorial = false)
  {
    game.StartToMenu();
    if (!tutorial) PlayerData.Instance.GameTime.AddAmount(60);
    PlayerCar player = game.StartRun();
    // Time.timeScale stays 0 until the scene's first frame, so waiting for it to rise means the
    // car has started to move.
    Assert.True(EngineHost.RunUntil(() => Time.timeScale > 0.0f, 10), "time runs");
    return player;
  }

  static Car CarAt(PlayerCar player, float ahead, int lane)
  {
    // Every car placed by the tests here is the second traffic prefab.
    return Autobahn.Instance.CreateCar(ExampleGame.Prefabs.traffic[1], player.car.BahnPosition + ahead, lane);
  }

  static Collectable CoinAt(PlayerCar player, float ahead, int lane)
  {
    float pos = player.car.BahnPosition + ahead;
    // The coin is spawned by the road part that covers the position, in the lane object for the
    // given id.
    return Autobahn.Instance.GetPart(pos).SpawnCollectable(ExampleGame.Prefabs.coin, pos, Autobahn.Instance.GetLane(lane));
  }

  static int CoinsOnTheRoad()
  {
    // Only collectables with coins above zero are counted, so other kinds in the pool are left
    // out.
    return Autobahn.Instance.CollectablesPool.GetComponentsInChildren<Collectable>().Count(c => c.coins > 0);
  }

  /// <summary>
  /// The default of 15 frames is enough for a whole lane change: in the steer test the change has
  /// begun after 2 frames and ended after 13 more.
  /// </summary>
  static void Press(KeyCode key, int frames = 15)
  {
    Input.PressKey(key);
    EngineHost.Frames(frames);
  }

  /// <summary>
  /// A horizontal drag of dx pixels, with a 5-pixel change in y, over two frames. Thirteen more
  /// frames let the lane change finish, 15 in all like Press.
  /// </summary>
  static void Swipe(float dx)
  {
    Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(400, 300), phase = TouchPhase.Began });
    EngineHost.Frame();
    Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(400 + dx, 305), phase = TouchPhase.Moved });
    EngineHost.Frame();
    Input.SetTouches();
    EngineHost.Frames(13);
  }

  /// <summary>Receives OnCrashed as PlayerCar, Pickup and the power-ups do.</summary>
  class CrashProbe : MonoBehaviour
  {
    /// <summary>
    /// As a private method, OnCrashed is reached only through Unity's message dispatch, and it
    /// stores the Car it was given.
    /// </summary>
    public Car crashed;
    void OnCrashed(Car car) { crashed = car; }
  }

  // ---------------------------------------------------------------- 1. start

  [Fact]
  public void PlayStartsARunWithTheSelectedCarInTheStartLaneAndTimeLockedUntilTheFirstFrame()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // The second player car prefab is selected by writing its model name into PlayerData before
      // the run starts.
      PlayerCar selected = ExampleGame.Prefabs.playerCars[1];
      PlayerData.Instance.CarModel.Value = selected.modelName;
      PlayerCar player = null;
      // OnGameStart is subscribed before StartRun, so player is set to PlayerCar.active exactly
      // when the game starts, and the asserts check that car.
      GameSceneManager.Instance.Subscribe(manager => manager.OnGameStart.Subscribe(_ => player = PlayerCar.active));
      game.StartRun();

      // Playing is entered with the selected car spawned in lane 3 and handed to the Autobahn.
      Assert.NotNull(player);
      Assert.Equal(selected.modelName, player.modelName);
      Assert.Equal(selected.GetComponent<Car>().carInfo.maxSpeed, player.maxSpeed);
      Assert.Same(player.car, Autobahn.Instance.playerCar);
      Assert.Equal(3, player.car.Lane);
      // The car stands exactly where its road part places lane 3 at position 0.
      Assert.Equal(player.car.AutobahnPart.GetCarPosition(0.0f, 3), player.transform.position);
      Assert.False(GameSceneManager.Active.StateMachine.ChangeState(GameState.PreGame));

      // Time stands until the scene's first frame; the car waits for it.
      Assert.Equal(0.0f, Time.timeScale);
      // timeScale goes from 0 to 1 within 10 frames while BahnPosition is still 0. Then 30 frames
      // carry the car past 35.
      Assert.True(EngineHost.RunUntil(() => Time.timeScale == 1.0f, 10));
      Assert.Equal(0.0f, player.car.BahnPosition);
      EngineHost.Frames(30);
      Assert.True(player.car.BahnPosition > 35.0f, "drove to " + player.car.BahnPosition);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ---------------------------------------------------------------- 2. drive

  [Fact]
  public void DrivingSpeedsUpLaysTheRoadAheadAndSpawnsSpacedTrafficInSixLanesAndCoins()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game);
      Car car = player.car;
      Autobahn autobahn = Autobahn.Instance;
      EngineHost.Frames(300);
      Assert.False(car.HasCrashed);

      // 10 s at the car's gain per minute.
      float speed = 40.0f + player.speedGainPerMinute / 6.0f;
      // Start speed 40 plus a sixth of the per-minute gain, since 300 frames are taken as 10 s.
      // The check allows 0.05 either way.
      Assert.InRange(car.speed, speed - 0.05f, speed + 0.05f);

      // Road ahead, none left far behind.
      float pos = car.BahnPosition;
      // A part must cover the car's position, while the part at 0 has already been removed after
      // 300 frames.
      Assert.NotNull(autobahn.GetPart(pos));
      Assert.Null(autobahn.GetPart(0.0f));
      Assert.True(autobahn.LastActivePart.Start + autobahn.LastActivePart.Length > pos + 200.0f);

      // Every lane has traffic, its cars at least 15 m (oncoming 45 m) apart; beside every
      // car one lane of its direction is free, so there is always a way through.
      foreach (int id in ksLanes)
      {
        Lane lane = autobahn.GetLane(id);
        Assert.NotNull(lane.First);
        // Consecutive entries of the lane's linked list must be at least 15 apart in the player's
        // direction and 45 apart when oncoming.
        float minGap = id < 0 ? 45.0f : 15.0f;
        for (var e = lane.First; e.Next != null; e = e.Next)
        {
          Assert.True(e.Next.Car.BahnPosition - e.Car.BahnPosition >= minGap, "lane " + id + " at " + e.Car.BahnPosition);
        }
        for (var e = lane.First; e != null; e = e.Next)
        {
          float at = e.Car.BahnPosition;
          // other * id > 0 selects the three lanes of this car's direction. Fewer than 3 of them
          // may hold a car within 5 of its position.
          Assert.True(ksLanes.Count(other => other * id > 0 && autobahn.GetLane(other).HasCarInRange(at - 5.0f, at + 5.0f)) < 3,
            "all lanes of one direction taken at " + at);
        }
      }
      Assert.True(CoinsOnTheRoad() > 0);
      // Cop cars and pickups have their share of the traffic.
      Assert.Contains(autobahn.VehiclesPool.GetComponentsInChildren<Car>(), c => c.carType == "CopCar" || c.carType == "Pickup");

      // The speed stops at the car's maximum.
      car.speed = player.maxSpeed - 0.01f;
      // Set just under the maximum, ten frames of gain must leave the speed clamped at exactly
      // maxSpeed.
      EngineHost.Frames(10);
      Assert.Equal(player.maxSpeed, car.speed);
    }
  }

  [Fact]
  public void TheFirstRunIsTheTutorialUntilTheCarHasLeftLanesThreeAndTwo()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game, tutorial: true);
      Autobahn autobahn = Autobahn.Instance;
      EngineHost.Frames(150);

      // Oncoming traffic only, no coins, the start speed and no multiplier.
      Assert.True(autobahn.tutorialMode);
      Assert.All(new[] { 1, 2, 3 }, id => Assert.True(autobahn.GetLane(id).Blocked && autobahn.GetLane(id).First == null));
      Assert.Contains(new[] { -1, -2, -3 }, id => autobahn.GetLane(id).First != null);
      Assert.Equal(0, CoinsOnTheRoad());
      // After 150 tutorial frames the speed is within 0.01 of 40 and the multiplier within 0.001
      // of 1.
      Assert.InRange(player.car.speed, 40.0f, 40.01f);
      Assert.InRange(player.DamageMultiplicator, 1.0f, 1.001f);

      // The run starts in lane 3. The first press to lane 2 keeps the tutorial, and the second, to
      // lane 1, ends it and unblocks lanes 1 to 3.
      Press(KeyCode.LeftArrow);
      Assert.True(autobahn.tutorialMode);
      Press(KeyCode.LeftArrow);
      Assert.False(autobahn.tutorialMode);
      Assert.All(new[] { 1, 2, 3 }, id => Assert.False(autobahn.GetLane(id).Blocked));

      // From here traffic comes in the player's direction, and the multiplier grows.
      EngineHost.Frames(300);
      Assert.Contains(new[] { 1, 2, 3 }, id => autobahn.GetLane(id).First != null);
      Assert.True(player.car.speed > 40.0f);
      Assert.True(player.DamageMultiplicator > 1.05f);
    }
  }

  // ---------------------------------------------------------------- 3. steer

  [Fact]
  public void ArrowsLettersControllerAndSwipesChangeLaneWithinTheRoad()
  {
    using (var game = new TestGame())
    {
      Car car = Run(game).car;
      // Two frames after the press ChangingLane is -1, toward lower ids. Thirteen more finish the
      // move, leaving the car within 0.01 of lane 2's position.
      Press(KeyCode.LeftArrow, 2);
      Assert.Equal(-1, car.ChangingLane);
      EngineHost.Frames(13);
      Assert.Equal(2, car.Lane);
      Assert.True((car.AutobahnPart.GetCarPosition(car.BahnPosition, 2) - car.transform.position).magnitude < 0.01f);

      Press(KeyCode.A);
      Assert.Equal(1, car.Lane);
      Press(KeyCode.D);
      Assert.Equal(2, car.Lane);
      // The DPad press goes through InControl's active device and steers right like D.
      InputManager.ActiveDevice.Press(InputControlType.DPadRight);
      EngineHost.Frames(15);
      Assert.Equal(3, car.Lane);
      // A swipe of -80 moves one lane down and +80 one lane up.
      Swipe(-80.0f);
      Assert.Equal(2, car.Lane);
      Swipe(80.0f);
      Assert.Equal(3, car.Lane);

      // Nothing right of lane 3; the median is closed where the road is.
      Press(KeyCode.RightArrow);
      Assert.Equal(3, car.Lane);
      Press(KeyCode.LeftArrow);
      Press(KeyCode.LeftArrow);
      // From lane 1 the median is closed on this part, so the third left press leaves the car in
      // lane 1 and uncrashed.
      Assert.False(car.AutobahnPart.isOpen);
      Press(KeyCode.LeftArrow);
      Assert.Equal(1, car.Lane);
      Assert.False(car.HasCrashed);
    }
  }

  // ---------------------------------------------------------------- 4. crash

  [Fact]
  public void RunningIntoTheCarAheadCrashesBothAndReportsTheHit()
  {
    using (var game = new TestGame())
    {
      // The tutorial keeps the player's direction free of other traffic.
      PlayerCar player = Run(game, tutorial: true);
      Car ahead = CarAt(player, 10.0f, 3);
      // The probe on the car ahead records the Car passed with OnCrashed, which must be that car
      // itself.
      CrashProbe probe = ahead.gameObject.AddComponent<CrashProbe>();
      Assert.True(EngineHost.RunUntil(() => player.car.HasCrashed, 60));

      Assert.True(ahead.HasCrashed);
      Assert.Same(ahead, probe.crashed);
      Assert.True(CrashCamController.Instance.crashStarted, "the player's car got OnCrashed");
      Assert.Equal(1, player.crashesTotal);
      // The first row of the hit list shows 1 for the single crash.
      Assert.Equal("1", HitList.Instance.rows[0].GetComponentInChildren<Text>().text);
      Assert.True(player.damageCaused.Value > 0.0f);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void SteeringIntoACarAlongsideCrashesIt()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game, tutorial: true);
      // The car 2 ahead in lane 2 is alongside when the player moves left from lane 3, so the lane
      // change itself causes both crashes.
      Car beside = CarAt(player, 2.0f, 2);
      Press(KeyCode.LeftArrow, 10);
      Assert.True(beside.HasCrashed);
      Assert.True(player.car.HasCrashed);
      Assert.Equal(1, player.crashesTotal);
    }
  }

  [Fact]
  public void DamageCountsTimesAMultiplierThatGrowsWithTheDistance()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game);
      EngineHost.Frames(150);
      // The multiplier is 1 plus ScoredBahnPosition × damageMultiplicatorPosFact, within 0.0001.
      // For example, 300 scored with a factor of 0.0002 gives 1.06.
      Assert.InRange(player.DamageMultiplicator - player.car.ScoredBahnPosition * player.damageMultiplicatorPosFact, 0.9999f, 1.0001f);
      Assert.True(player.DamageMultiplicator > 1.05f);

      Car ahead = CarAt(player, 6.0f, 3);
      Assert.True(EngineHost.RunUntil(() => ahead.HasCrashed, 60));
      float before = player.damageCaused.Value;
      // Damage of 1000 applied to the crashed car must raise damageCaused by 1000 times the
      // current multiplier, compared to one decimal place.
      ahead.ApplySimpleDamage(1000.0f, null);
      Assert.Equal(before + 1000.0f * player.DamageMultiplicator, player.damageCaused.Value, 1);
    }
  }

  // ---------------------------------------------------------------- 5. collect

  [Fact]
  public void DrivingThroughACoinCollectsIt()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game, tutorial: true);
      // The tutorial holds the speed at 40 and keeps lane 3 clear, and 30 frames carry the car
      // through a coin 20 ahead.
      Collectable coin = CoinAt(player, 20.0f, 3);
      EngineHost.Frames(30);
      Assert.Equal(1L, (long)player.coinsCollected);
      Assert.False(coin.gameObject.activeSelf);
    }
  }

  [Fact]
  public void TheDoublerDoublesEveryCoin()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // With a price of 0 the doubler is unlocked without coins, so the single coin below counts
      // as 2.
      Assert.True(PlayerData.Instance.UnlockItemWithCoins("doubler", 0));
      PlayerCar player = game.StartRun();
      CoinAt(player, 20.0f, 3);
      EngineHost.Frames(30);
      Assert.Equal(2L, (long)player.coinsCollected);
    }
  }

  // ---------------------------------------------------------------- 6. game over

  [Fact]
  public void TheRunEndsTwoSlowSecondsAfterTheCrashAndItsResultsAreSaved()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game);
      bool processed = false;
      // Subscribed before the crash so that the flag catches OnGameOverProcessed when it fires.
      GameSceneManager.Active.OnGameOverProcessed.Subscribe(_ => processed = true);
      CoinAt(player, 15.0f, 3);
      CarAt(player, 30.0f, 3);

      // slowSince is the time the player's body last fell below speed 2 after the crash. Any frame
      // uncrashed or at 2 or faster resets it to MaxValue.
      float slowSince = float.MaxValue;
      Assert.True(EngineHost.RunUntil(() =>
      {
        if (!player.car.HasCrashed || player.GetComponent<Rigidbody>().velocity.magnitude >= 2.0f) slowSince = float.MaxValue;
        else if (slowSince == float.MaxValue) slowSince = Time.time;
        return GameSceneManager.GameOver;
      }, 900));
      // At game over the body has been slow for at least 1.99 s, a margin of 0.01 on the two
      // seconds.
      Assert.True(Time.time - slowSince >= 1.99f, "slow for " + (Time.time - slowSince) + " s");
      Assert.True(processed);
      Assert.False(GameSceneManager.Active.StateMachine.ChangeState(GameState.Playing));

      long distance = (long)player.car.ScoredBahnPosition;
      long damage = (long)player.damageCaused.Value;
      // The expected coin balance is 500 plus the coins collected in the run, and coins > 500
      // requires at least one coin picked up.
      long coins = 500 + (long)player.coinsCollected;
      Assert.True(coins > 500 && damage > 0);
      // saved runs twice: once on the live data, and once after a new TestGame on the same folder
      // has loaded it again.
      Action saved = () =>
      {
        PlayerData data = PlayerData.Instance;
        Assert.Equal(distance, data.Best.ValueLong);
        Assert.Equal(distance, data.Total.TotalValue);
        Assert.Equal(damage, data.BestCrash.ValueLong);
        Assert.Equal(damage, data.TotalCrashValue.TotalValue);
        Assert.Equal(1L, data.GamesPlayed.TotalValue);
        Assert.True(data.GameTime.TotalValue > 60L);
        Assert.Equal(coins, data.Coins.TotalValue);
      };
      saved();
      // A second start on the same data reads back what Synchronize saved.
      new TestGame(game.DataFolder).StartToMenu();
      saved();
    }
  }

  // ---------------------------------------------------------------- 7. HUD

  [Fact]
  public void TheHudFollowsThePlayerCar()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = Run(game);
      PlayerHUD_uGUI hud = PlayerHUD_uGUI.Instance;
      EngineHost.Frames(300);
      CoinAt(player, 15.0f, 3);
      EngineHost.Frames(30);

      Assert.Equal(1.0f, hud.playerHUDCanvasGroup.alpha);
      // The label shows the multiplier floored to tenths with two decimals. For example, 1.27
      // gives floor(12.7) × 0.1 = 1.2 and the text "1.20".
      Assert.Equal(string.Format("{0:0.00}", Mathf.Floor(player.DamageMultiplicator / 0.1f) * 0.1f), hud.multiplicatorLabel.text);
      Assert.NotEqual("1.00", hud.multiplicatorLabel.text);
      Assert.Equal(player.coinsCollected.ToString(), hud.coinsLabel.text);
      // A fresh game shows 3 sticks of dynamite, and its button stays hidden until the crash.
      Assert.Equal("3", hud.dynamiteLabel.text);
      Assert.False(hud.dynamiteButton.activeSelf, "dynamite only after the crash");
      Assert.False(hud.actionButton.activeSelf, "the car has no power-up");

      Car ahead = CarAt(player, 10.0f, 3);
      Assert.True(EngineHost.RunUntil(() => player.car.HasCrashed, 60));
      EngineHost.Frame();
      // The score label groups thousands and shows no decimals. For example, 12345.6 is formatted
      // as 12,346 in a culture that uses commas.
      Assert.Equal(string.Format("{0:#,0}", player.damageCaused.Value), hud.scoreLabel.text);
      Assert.NotEqual("0", hud.scoreLabel.text);
      Assert.True(hud.dynamiteButton.activeSelf);

      // Return fires a stick of dynamite.
      Press(KeyCode.Return, 1);
      Assert.Equal("2", hud.dynamiteLabel.text);
    }
  }

  // ---------------------------------------------------------------- water

  [Fact]
  public void WaterStillSlowsABodyWhenTheBodyBeforeItHasLeft()
  {
    using (var game = new TestGame())
    {
      // The trigger box is 100 × 10 × 100 and centered 5 below the object, so its top is at y 0.
      // The body at y 5 is above the water and the one at y 0 is at the surface.
      GameObject water = new GameObject("Water");
      BoxCollider volume = water.AddComponent<BoxCollider>();
      volume.isTrigger = true;
      volume.center = new Vector3(0.0f, -5.0f, 0.0f);
      volume.size = new Vector3(100.0f, 10.0f, 100.0f);
      WaterSurface surface = water.AddComponent<WaterSurface>();
      surface.controlledByParts = false;
      EngineHost.Frame();

      Rigidbody left = Body(new Vector3(0.0f, 5.0f, 0.0f));
      Rigidbody swimming = Body(new Vector3(5.0f, 0.0f, 0.0f));
      swimming.velocity = new Vector3(0.0f, -8.0f, 10.0f);
      swimming.mass = 1200.0f;
      water.SendMessage("OnTriggerEnter", left.GetComponent<Collider>());
      // OnTriggerEnter is sent for both bodies, including the one outside the volume. With -8 in,
      // three quarters taken leaves -2.
      water.SendMessage("OnTriggerEnter", swimming.GetComponent<Collider>());
      // Falling in takes three quarters of the vertical speed, whatever the body's mass.
      Assert.Equal(-2.0f, swimming.velocity.y, 3);

      // One physics step: the body that left the water is dropped, the other still gets the drag.
      water.SendMessage("FixedUpdate");
      Assert.True(swimming.velocity.z < 10.0f, "velocity " + swimming.velocity);
    }
  }

  /// <summary>
  /// An object with a box collider and a rigidbody at the given position, the kind of body the
  /// water trigger receives.
  /// </summary>
  static Rigidbody Body(Vector3 position)
  {
    GameObject go = new GameObject("Body");
    go.transform.position = position;
    go.AddComponent<BoxCollider>();
    return go.AddComponent<Rigidbody>();
  }
}
