/*
 * Runs each power-up and special car through a live run of the game scene. StartWith takes a fresh
 * TestGame from the menu and credits exactly the coins needed to unlock the car and, optionally,
 * its power-up. It then stores the configuration, starts the run and waits until the car has
 * covered 20 units of road. The other helpers act as the player does, by clicking HUD buttons
 * through the EventSystem, pressing keys or faking touches, and place traffic relative to the
 * active player car. Effects() counts the active explosion effects so that a test can compare the
 * count before and after an action.
 */
using System;
using System.Linq;
using Example;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Power-ups and special cars (issue 7), each from the car's configuration (CarSelection) through a
/// run of the example's game scene, fired by the HUD, touches or keys as the player fires them.
/// Traffic a test needs is put on the road as Autobahn puts it there.
/// </summary>
public class PowerUpTests
{
  /// <summary>
  /// From the menu: the car unlocked and chosen, its power-up unlocked with coins and put in its
  /// configuration, then Play. A player with recorded game time skips the tutorial (which holds the
  /// speed and keeps traffic out of lanes 1 to 3).
  /// </summary>
  static PlayerCar StartWith(TestGame game, string model, string powerUp = null, bool tutorial = false)
  {
    // Each Unlock comes right after a credit of exactly its price, so the player can afford it
    // whatever the balance was. The Assert.True fails the test if the unlock is refused anyway.
    game.StartToMenu();
    PlayerData data = PlayerData.Instance;
    // With tutorial: true, GameTime stays untouched and the first-run state holds. Tests use that
    // to make the traffic they spawn the only traffic in lanes 1 to 3, at a steady speed.
    if (!tutorial) data.GameTime.AddAmount(60);
    PlayerCar prefab = game.GameData.PlayerCars.FindObject(model);
    data.Coins.CreditAmount(prefab.unlockPrice);
    Assert.True(Unlockable.Unlock(prefab.unlockable));
    data.CarModel.Value = model;
    if (powerUp != null)
    {
      PowerUpInfo info = game.GameData.PowerUps.FindObject(powerUp);
      data.Coins.CreditAmount(info.price);
      Assert.True(Unlockable.Unlock(info));
      // Only the power-up field of the configuration is set; ApplyConfiguration takes it by ref
      // and returns whether it was accepted for this model.
      CarConfiguration config = new CarConfiguration { powerup = powerUp };
      Assert.True(new CarSelection(model).ApplyConfiguration(ref config));
    }
    // Checking modelName on the car that StartRun returns confirms that the CarModel written into
    // PlayerData above reached the scene.
    PlayerCar player = game.StartRun();
    Assert.Equal(model, player.modelName);
    // The HUD shows its buttons once the car has scored.
    Assert.True(EngineHost.RunUntil(() => player.car.BahnPosition > 20.0f, 60), "driving");
    return player;
  }

  /// <summary>
  /// Places a traffic car of the given carType a distance ahead of the active player car. Positive
  /// lanes run in the player's direction and negative ones are oncoming. First throws if no traffic
  /// prefab has that type.
  /// </summary>
  static Car Spawn(string model, float ahead, int lane)
  {
    Car prefab = ExampleGame.Prefabs.traffic.First(c => c.carType == model);
    return Autobahn.Instance.CreateCar(prefab, PlayerCar.active.car.BahnPosition + ahead, lane);
  }

  /// <summary>
  /// The visibility assert comes first, so a hidden button fails the test with its name instead of
  /// being clicked. The click is then sent straight to the button's pointer-click handlers rather
  /// than through a screen position.
  /// </summary>
  static void Tap(GameObject button)
  {
    Assert.True(button.activeInHierarchy, button.name + " shown");
    ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
  }

  /// <summary>
  /// Runs the requested frames right after the key press, so the game has handled the input before
  /// the caller asserts; one frame by default.
  /// </summary>
  static void Press(KeyCode key, int frames = 1)
  {
    Input.PressKey(key);
    EngineHost.Frames(frames);
  }

  static void Touch(TouchPhase phase, float y, int tapCount = 1)
  {
    // Sets one touch with a fixed finger id at x 640 and the given height, then advances one frame
    // so that phase is read on its own.
    Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(640, y), phase = phase, tapCount = tapCount });
    EngineHost.Frame();
  }

  /// <summary>
  /// Began at y 300 and then Moved to y 400 makes a 100-pixel upward drag over two frames. Clearing
  /// the touches afterwards stops the finger from lasting into later frames.
  /// </summary>
  static void SwipeUp()
  {
    Touch(TouchPhase.Began, 300);
    Touch(TouchPhase.Moved, 400);
    Input.SetTouches();
  }

  /// <summary>
  /// Both phases carry tapCount 2 at the same spot, which makes this a double tap. The touches are
  /// then cleared as in SwipeUp.
  /// </summary>
  static void DoubleTap()
  {
    Touch(TouchPhase.Began, 300, 2);
    Touch(TouchPhase.Ended, 300, 2);
    Input.SetTouches();
  }

  /// <summary>The explosion effects out of the "Shuriken" pool.</summary>
  static Transform[] Effects()
  {
    // Only active children count, so inactive entries under the pool are left out; tests compare
    // the length before and after an action.
    Transform pool = PoolManager.Pools["Shuriken"].transform;
    return Enumerable.Range(0, pool.childCount).Select(pool.GetChild).Where(t => t.gameObject.activeSelf).ToArray();
  }

  // ---------------------------------------------------------------- 1. boost

  [Fact]
  public void BoostBurstsTo180AndBackRefillsInTwoSecondsAndACrashDuringItExplodes()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", "boost");
      Car car = player.car;
      // The cooldown is read before firing. Its Value reaching 1.0 is the point the 1.9 to 2.1 s
      // window below measures up to.
      var cooldown = player.GetComponent<IPowerUp>().GetCooldown();

      Tap(PlayerHUD_uGUI.Instance.actionButton);
      // Time.time at the tap is the start of the interval asserted once the cooldown is full.
      float fired = Time.time;
      Assert.True(EngineHost.RunUntil(() => car.speed >= 180.0f, 30), "nitro up to 180");
      // SpeedControlEnabled turning back on marks the end of the boost, and the speed must then be
      // within 0.1 of ControlledSpeed.
      Assert.True(EngineHost.RunUntil(() => player.SpeedControlEnabled, 60), "back to the controlled speed");
      Assert.InRange(car.speed, player.ControlledSpeed - 0.1f, player.ControlledSpeed + 0.1f);
      Assert.True(EngineHost.RunUntil(() => cooldown.Value >= 1.0f, 60), "cooldown full");
      Assert.InRange(Time.time - fired, 1.9f, 2.1f);

      // M fires it again; the car ahead is hit during the boost, and the crash sets off its explosion.
      Car ahead = Spawn("Liga", 40.0f, car.Lane);
      // Counted after the spawn and before M, so the one extra active effect afterwards comes from
      // the crash.
      int effects = Effects().Length;
      Press(KeyCode.M);
      Assert.True(EngineHost.RunUntil(() => car.HasCrashed, 30), "crashed into the car ahead");
      // Two more frames pass before the car ahead and the effect count are checked.
      EngineHost.Frames(2);
      Assert.True(ahead.HasCrashed);
      Assert.Equal(effects + 1, Effects().Length);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ---------------------------------------------------------------- 2. jump

  [Fact]
  public void AJumpOverACarPaysCoinsWithTheCoinsEffect()
  {
    using (var game = new TestGame())
    {
      // The tutorial keeps lane 3 free of other traffic and the speed held, so the slow car is the
      // only car in the way.
      PlayerCar player = StartWith(game, "Coupe", "jump", tutorial: true);
      // The upward swipe fires the jump. spinning must be true at once and false again once the
      // car has landed.
      SwipeUp();
      Assert.True(player.car.spinning);
      // Spawned 6 ahead at speed 5 after the jump has begun, so the player passes over it. After
      // landing it must be more than 10 behind, with neither car crashed.
      Car slow = Spawn("Liga", 6.0f, 3);
      slow.speed = 5.0f;

      Assert.True(EngineHost.RunUntil(() => !player.car.spinning, 40), "landed");
      Assert.True(slow.BahnPosition < player.car.BahnPosition - 10.0f, "the car is behind");
      Assert.False(player.car.HasCrashed);
      Assert.False(slow.HasCrashed);
      // Passing over the one car pays 5 coins, and the coins-earned effect shows the same 5 in its
      // small text.
      Assert.Equal(5L, (long)player.coinsCollected);
      CoinsEarnedEffect effect = CandyInGameUI.Instance.GetComponentInChildren<CoinsEarnedEffect>();
      Assert.Equal("5", effect.smallText.text);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ---------------------------------------------------------------- 3. magnet

  [Fact]
  public void MagnetPullsTheCarAheadBrakesOthersAndKnocksCloseOncomingCarsOffTheRoad()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", "magnet");
      Car car = player.car;
      // The run starts in lane 3, so the pulled car is the one in the player's lane and the braked
      // one is in the lane beside it. After 15 frames their speeds must be above 37 and below 33.
      Car pulled = Spawn("Liga", 15.0f, 3);
      Car braked = Spawn("Atilog", 15.0f, 2);
      EngineHost.Frames(15);
      Assert.True(pulled.speed > 37.0f, "pulled " + pulled.speed);
      Assert.True(braked.speed < 33.0f, "braked " + braked.speed);

      // Onto the open median, and from there into the first oncoming lane while it is free.
      Assert.True(EngineHost.RunUntil(() => car.AutobahnPart.isOpen, 1500), "the road opens");
      // From lane 3 the three presses pass lanes 2 and 1 onto the open median, with 10 frames for
      // each change. The fourth press waits until lane -1 is empty from 5 behind to 60 ahead.
      for (int i = 0; i < 3; ++i) Press(KeyCode.LeftArrow, 10);
      Assert.True(EngineHost.RunUntil(() => !Autobahn.Instance.GetLane(-1).HasCarInRange(car.BahnPosition - 5.0f, car.BahnPosition + 60.0f), 60), "lane -1 free");
      Press(KeyCode.LeftArrow, 10);
      Assert.Equal(-1, car.Lane);

      // An oncoming car 50 m ahead brakes; once the player heads for the next lane, it is knocked
      // off the road as it comes within 25 m. A pickup beside it is spared.
      Car oncoming = Spawn("Liga", 50.0f, -1);
      Car pickup = Spawn("Pickup", 50.0f, -2);
      // After two frames the oncoming car must already be below 35 and uncrashed, so the braking
      // comes before any knock-off.
      EngineHost.Frames(2);
      Assert.True(oncoming.speed < 35.0f, "braked " + oncoming.speed);
      Assert.False(oncoming.HasCrashed);
      Press(KeyCode.LeftArrow);
      Assert.True(EngineHost.RunUntil(() => oncoming.HasCrashed, 15), "knocked off");
      Assert.True(oncoming.Rigidbodies[0].velocity.y > 0.0f, "thrown up");
      // Distances are taken between BahnPositions, so the 25 m range is widened by both cars'
      // lengths. The pickup passes the same distance check and must still be uncrashed.
      Assert.True(oncoming.BahnPosition - car.BahnPosition < 25.0f + car.length + oncoming.length);
      Assert.True(pickup.BahnPosition - car.BahnPosition < 25.0f + car.length + pickup.length);
      Assert.False(pickup.HasCrashed);
    }
  }

  // ---------------------------------------------------------------- 4. blow

  [Fact]
  public void BlowCrashesTrafficInItsConeAndSteersItAwayFromThePlayersLane()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", "blow", tutorial: true);
      Car target = Spawn("Liga", 12.0f, 2);
      Car outside = Spawn("Atilog", 3.0f, 1);
      // The x position before the blow is kept so that the steering away can be measured as a drop
      // of more than 1 in x.
      float x = target.transform.position.x;

      // The engine reports both to the sensor's trigger; only the first is in the cone ahead.
      PowerUpBlowSensor sensor = player.GetComponentInChildren<PowerUpBlowSensor>();
      // Sending OnTriggerEnter directly lets the test choose exactly which colliders the sensor
      // receives, without waiting for physics contacts.
      sensor.SendMessage("OnTriggerEnter", target.body.GetComponent<Collider>());
      sensor.SendMessage("OnTriggerEnter", outside.body.GetComponent<Collider>());
      EngineHost.Frames(30);
      Assert.True(target.HasCrashed);
      Assert.False(outside.HasCrashed);
      Assert.True(target.transform.position.x < x - 1.0f, "steered away: x " + x + " to " + target.transform.position.x);
      // The one crashed target must add at least 3000 to damageCaused while the player's car stays
      // whole.
      Assert.True(player.damageCaused.Value >= 3000.0f);
      Assert.False(player.car.HasCrashed);
    }
  }

  // ---------------------------------------------------------------- 5. explosive

  [Fact]
  public void ExplosiveDetonatesThePlayersCar()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", "explosive", tutorial: true);
      int effects = Effects().Length;
      // One frame after the double tap the car has crashed, hasAction is false because the
      // power-up is spent, and one more effect is active.
      DoubleTap();
      EngineHost.Frame();
      Assert.True(player.car.HasCrashed);
      Assert.False(player.hasAction.Value);
      Assert.Equal(effects + 1, Effects().Length);
    }
  }

  // ---------------------------------------------------------------- 6. hijack, Hackervan

  [Fact]
  public void HijackTakesOverTheCarAheadAndACandyCopCarGivesTheMagnet()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", "hijack", tutorial: true);
      Car car = player.car;
      // The original body, wheels and CarInfo are kept so the test can show they are replaced
      // after the takeover.
      GameObject body = car.body, wheels = car.wheels;
      Car.CarInfo info = car.carInfo;
      Car target = Spawn("CandyCopCar", 25.0f, 3);
      EngineHost.Frame();
      // One frame after the spawn, the GroundEffect's toFollow must already be the target's mesh,
      // before the tap.
      Assert.Equal(target.meshTransform, UnityEngine.Object.FindObjectOfType<GroundEffect>().toFollow);

      Tap(PlayerHUD_uGUI.Instance.actionButton);
      Assert.True(player.GetComponent<PowerUpHijack>().IsHacking);
      // The takeover is detected by the player gaining a PowerUpMagnet, the ability a CandyCopCar
      // gives.
      Assert.True(EngineHost.RunUntil(() => player.GetComponent<PowerUpMagnet>() != null, 120), "taken over");
      Assert.StartsWith("CandyCopCarMesh", car.meshTransform.name);
      // Unity's overloaded == reports destroyed objects as null, so this shows the old body and
      // wheels were destroyed. The new ones are parented to the car's own transform.
      Assert.True(body == null && wheels == null, "its own body and wheels gone");
      Assert.Equal(car.transform, car.body.transform.parent);
      Assert.Equal(car.transform, car.wheels.transform.parent);
      Assert.NotSame(info, car.carInfo);
      Assert.Equal(1400.0f, player.GetComponent<Rigidbody>().mass);
      Assert.Equal(0.3f, player.GetComponent<Rigidbody>().drag);
      Assert.False(target.gameObject.activeSelf, "the target is despawned");
      // Seventy-five frames later the PowerUpHijack component has been removed from the player and
      // the car is still intact.
      EngineHost.Frames(75);
      Assert.Null(player.GetComponent<PowerUpHijack>());
      Assert.False(car.HasCrashed);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void ALaneChangeCancelsTheHack()
  {
    using (var game = new TestGame())
    {
      // Without the tutorial the speed is not held, so the slowdown and recovery are compared with
      // the speed read just before the hack starts.
      PlayerCar player = StartWith(game, "Coupe", "hijack");
      Car car = player.car;
      Car target = Spawn("Liga", 25.0f, 3);
      float speed = car.speed;
      // Here the hack is started by the upward swipe instead of the HUD button.
      SwipeUp();
      PowerUpHijack hijack = player.GetComponent<PowerUpHijack>();
      Assert.True(hijack.IsHacking);
      EngineHost.Frames(20);
      Assert.True(car.speed < speed - 3.0f, "slowed for the hack");

      // One left press and the one frame Press runs are enough to cancel. IsHacking is false and
      // the speed is back between the earlier speed and 1 above it.
      Press(KeyCode.LeftArrow);
      Assert.False(hijack.IsHacking);
      Assert.InRange(car.speed, speed, speed + 1.0f);
      // After 120 more frames the target is still active and the mesh is still the Coupe's, so the
      // cancelled hack never completed.
      EngineHost.Frames(120);
      Assert.False(hijack.HasHacked);
      Assert.True(target.gameObject.activeSelf);
      Assert.StartsWith("CoupeMesh", car.meshTransform.name);
    }
  }

  /// <summary>
  /// One run per model, each checking that the van takes on that model's mesh and its particular
  /// ability.
  /// </summary>
  [Theory]
  [InlineData("CopCar")]
  [InlineData("Pickup")]
  [InlineData("Cubara")]
  public void HackervanGainsTheAbilityOfTheCarItTakes(string model)
  {
    using (var game = new TestGame())
    {
      // No power-up is unlocked for the van; its hasAction turns true once the spawned target is
      // within range.
      PlayerCar van = StartWith(game, "Hackervan");
      Car car = van.car;
      Car target = Spawn(model, 25.0f, 3);
      Assert.True(EngineHost.RunUntil(() => van.hasAction.Value, 5), "target in range");
      Tap(PlayerHUD_uGUI.Instance.actionButton);
      Assert.True(EngineHost.RunUntil(() => van.GetComponent<Hackervan>().HasHacked, 120), "taken over");
      Assert.StartsWith(model + "Mesh", car.meshTransform.name);
      // The target left its lane (its pooled object may already drive again as new traffic).
      Assert.False(Autobahn.Instance.GetLane(3).HasCarInRange(car.BahnPosition - 5.0f, car.BahnPosition + 45.0f), "the target is gone");
      // One more frame passes before the case-by-case checks of the ability taken over.
      EngineHost.Frame();

      // CopCar: a siren playing under the new mesh. Pickup: Space crashes the car and the mass is
      // 1600. Cubara: hasAction is true and M fires a nitro up to 180.
      switch (model)
      {
        case "CopCar":
          AudioSource siren = van.GetComponent<CopCar>().siren;
          Assert.True(siren.isPlaying);
          Assert.Equal(car.meshTransform, siren.transform.parent);
          break;
        case "Pickup":
          Assert.NotNull(van.GetComponent<Pickup>());
          Press(KeyCode.Space);
          Assert.True(car.HasCrashed);
          Assert.Equal(1600.0f, van.GetComponent<Rigidbody>().mass);
          break;
        case "Cubara":
          Assert.True(van.hasAction.Value);
          Press(KeyCode.M);
          Assert.True(EngineHost.RunUntil(() => car.speed >= 180.0f, 30), "nitro");
          break;
      }
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ---------------------------------------------------------------- 7. tank

  [Fact]
  public void TankFiresReloadsAndDamageGivesSmokeThenACrash()
  {
    using (var game = new TestGame())
    {
      // No power-up id here; Space fires the tank. The tutorial keeps lane 3 for the spawned
      // targets.
      PlayerCar player = StartWith(game, "Tank", tutorial: true);
      Tank tank = player.GetComponent<Tank>();
      AudioSource shot = tank.shotAudioSource;

      // The shell hits the car ahead, which explodes for score.
      Car target = Spawn("Liga", 30.0f, 3);
      // Within the one frame of this press the shot sound plays, the muzzle light is on,
      // ShootTooltip is stored as 1 and the target 30 ahead has crashed.
      Press(KeyCode.Space);
      Assert.True(shot.isPlaying);
      Assert.True(player.car.meshTransform.GetComponentInChildren<Light>().enabled, "muzzle flash");
      Assert.Equal(1, PlayerPrefs.GetInt("ShootTooltip"));
      Assert.True(target.HasCrashed);
      Assert.True(player.damageCaused.Value > 0.0f);
      // The sound is stopped by hand so that isPlaying afterwards shows whether the next press
      // fired.
      shot.Stop();
      EngineHost.Frames(60);
      // Sixty frames after the first shot the gun is still reloading, so this press makes no
      // sound. The 15 frames after it complete the 75 used between each later shot.
      Press(KeyCode.Space);
      Assert.False(shot.isPlaying, "reloading");
      EngineHost.Frames(15);

      // Shells hitting a car just ahead: the blast reaches the tank, each time with the most damage
      // a hit can do, 10000 of 50000.
      for (int i = 0; i < 5; ++i)
      {
        Spawn("Liga", 8.0f, 3);
        Press(KeyCode.Space);
        Assert.True(shot.isPlaying, "reloaded after 2.5 s");
        shot.Stop();
        // After three hits, 3 × 10000 = 30000 of 50000, the tank has not crashed but smokes at
        // about 0.2. After all five hits, 50000, it has crashed and smokeIntensity is 1.0.
        if (i == 2)
        {
          Assert.False(player.car.HasCrashed);
          Assert.True(tank.engineSmoke.activeSelf);
          Assert.InRange(tank.smokeIntensity, 0.19f, 0.21f);
        }
        EngineHost.Frames(75);
      }
      Assert.True(player.car.HasCrashed);
      Assert.Equal(1.0f, tank.smokeIntensity);
    }
  }

  // ---------------------------------------------------------------- 8. pickup

  [Fact]
  public void PickupDetonatesFromTheHudAndItsTooltipShowsUntilTheFirstTime()
  {
    using (var game = new TestGame())
    {
      // On the first Pickup run the detonate tooltip shows and the action button stays hidden; the
      // dynamite button detonates instead.
      PlayerCar player = StartWith(game, "Pickup", tutorial: true);
      Assert.Equal("DetonateTooltip".l(), Tooltip.Instance.tooltip);
      Assert.False(PlayerHUD_uGUI.Instance.actionButton.activeSelf);
      int effects = Effects().Length;
      Tap(PlayerHUD_uGUI.Instance.dynamiteButton);
      EngineHost.Frame();
      Assert.True(player.car.HasCrashed);
      Assert.Equal(effects + 1, Effects().Length);
      Assert.Equal(1, PlayerPrefs.GetInt("DetonateTooltip"));

      // The engine is quit and a new TestGame is opened on the same data folder, so the second run
      // reads the DetonateTooltip value the first one stored. The tooltip must no longer show.
      EngineHost.Quit();
      using (var again = new TestGame(game.DataFolder))
      {
        StartWith(again, "Pickup");
        Assert.NotEqual("DetonateTooltip".l(), Tooltip.Instance.tooltip);
      }
    }
  }

  // ---------------------------------------------------------------- 9. dynamite

  [Fact]
  public void DynamiteAfterACrashExplodesAtTheCrashCamTargetAndWithNoneLeftFails()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartWith(game, "Coupe", tutorial: true);
      // A car 8 ahead in lane 3 causes the crash, since dynamite is used only after one.
      Spawn("Liga", 8.0f, 3);
      Assert.True(EngineHost.RunUntil(() => player.car.HasCrashed, 60), "crashed");
      // Two frames pass before the crash cam's target is read; it must be set for the explosion
      // position to be compared.
      EngineHost.Frames(2);
      PlayerBalance dynamite = PlayerData.Instance.Dynamite;
      long count = dynamite.TotalValue;
      Transform target = CrashCamController.Instance.target;
      Assert.NotNull(target);

      int effects = Effects().Length;
      // Return spends one stick and places the TNT explosion exactly at the crash cam target. Its
      // effect becomes active one frame later.
      Press(KeyCode.Return);
      Assert.Equal(count - 1, dynamite.TotalValue);
      Explosion tnt = UnityEngine.Object.FindObjectsOfType<Explosion>().Single(e => e.name.StartsWith("TNTExplosion"));
      Assert.Equal(target.position, tnt.transform.position);
      EngineHost.Frame();
      Assert.Equal(effects + 1, Effects().Length);

      // After the first stick the balance is count - 1, so debiting count - 1 leaves exactly 0.
      // The next Return must then add no effect and play one more failed sound.
      dynamite.DebitAmount(count - 1);
      effects = Effects().Length;
      int fails = MasterAudio.Played.Count(s => s == MasterAudio.SoundType.FailedSound);
      Press(KeyCode.Return, 2);
      Assert.Equal(0L, dynamite.TotalValue);
      Assert.Equal(effects, Effects().Length);
      Assert.Equal(fails + 1, MasterAudio.Played.Count(s => s == MasterAudio.SoundType.FailedSound));
    }
  }

  // ---------------------------------------------------------------- 10. explosion

  [Fact]
  public void AnExplosionCrashesPushesAndDamagesCarsInItsRadiusAndSplashesUnderWater()
  {
    using (var game = new TestGame())
    {
      // The explosive power-up is fired with M here rather than with the double tap.
      PlayerCar player = StartWith(game, "Coupe", "explosive", tutorial: true);
      Car near = Spawn("Liga", 2.0f, 2);
      Car far = Spawn("Atilog", 30.0f, 3);
      EngineHost.Frame();
      Vector3 center = player.transform.position;
      float x = near.transform.position.x;

      // M with two frames: the car 2 ahead in lane 2 is inside the blast radius and the one 30
      // ahead is not. The near car must be pushed toward negative x faster than 5.
      Press(KeyCode.M, 2);
      Assert.True(player.car.HasCrashed);
      Assert.True(near.HasCrashed);
      Assert.False(far.HasCrashed);
      Assert.True(near.Rigidbodies[0].velocity.x < -5.0f, "pushed away: " + near.Rigidbodies[0].velocity);
      Assert.True(player.damageCaused.Value > 0.0f);

      // A lake: explosions under its surface throw up a splash instead, a heavy one when shallow.
      GameObject lake = new GameObject("Lake", typeof(BoxCollider), typeof(WaterSurface));
      // The lake is 200 ahead of the earlier blast point with a 40 by 20 by 40 box, and
      // controlledByParts is off as in the water test of RunTests.
      lake.transform.position = center + new Vector3(0.0f, -1.0f, 200.0f);
      lake.GetComponent<BoxCollider>().size = new Vector3(40.0f, 20.0f, 40.0f);
      lake.GetComponent<WaterSurface>().controlledByParts = false;
      EngineHost.Frame();
      int effects = Effects().Length;
      // Two crash explosions go off at 1 and 5 below the lake's center. Neither adds a Shuriken
      // effect; exactly one heavy and one light water splash appear instead.
      UnityEngine.Object.Instantiate(ExampleGame.Prefabs.crashExplosion, lake.transform.position + Vector3.down * 1.0f, Quaternion.identity);
      UnityEngine.Object.Instantiate(ExampleGame.Prefabs.crashExplosion, lake.transform.position + Vector3.down * 5.0f, Quaternion.identity);
      EngineHost.Frame();
      Assert.Equal(effects, Effects().Length);
      Assert.Single(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("WaterExplosionHeavy"));
      Assert.Single(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("WaterExplosionLight"));
    }
  }

  // ---------------------------------------------------------------- the M and Space keys and the pause

  [Fact]
  public void MOrAPickupsSpaceFiresOnlyWhileTheGameIsNotPaused()
  {
    // Each case holds a car, its power-up id (null for the Pickup), the key that fires it and a
    // check on the player that is true once it has fired.
    var cases = new (string model, string id, KeyCode key, Func<PlayerCar, bool> fired)[]
    {
      ("Coupe", "boost", KeyCode.M, p => !p.SpeedControlEnabled),
      ("Coupe", "jump", KeyCode.M, p => p.car.spinning),
      ("Coupe", "explosive", KeyCode.M, p => p.car.HasCrashed),
      ("Coupe", "hijack", KeyCode.M, p => p.GetComponent<PowerUpHijack>().IsHacking),
      ("Pickup", null, KeyCode.Space, p => p.car.HasCrashed),
    };
    foreach (var c in cases)
    {
      using (var game = new TestGame())
      {
        // Each case gets a fresh game in the tutorial, so the Liga 25 ahead in lane 3 is the only
        // car there.
        PlayerCar player = StartWith(game, c.model, c.id, tutorial: true);
        Spawn("Liga", 25.0f, 3);
        Tap(PlayerHUD_uGUI.Instance.pauseButton);
        Assert.True(GameSceneManager.Paused);
        Press(c.key);
        // Space on the pause screen presses its play button: it resumes, and only that.
        Assert.Equal(c.key == KeyCode.Space, EngineHost.RunUntil(() => !GameSceneManager.Paused, 60));
        Assert.False(c.fired(player), c.model + " " + c.id + " fired while paused");
        // When M left the game paused, it is resumed directly, so both paths reach the second
        // press unpaused.
        if (GameSceneManager.Paused) GameSceneManager.Active.ResumeGame();
        EngineHost.Frame();
        // The same key must now fire the power-up, proving the earlier press was held back only by
        // the pause.
        Press(c.key);
        Assert.True(c.fired(player), c.model + " " + c.id + " fired");
      }
    }
  }
}
