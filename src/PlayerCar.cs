/*
 * Drives the player's car: each frame it turns keyboard, controller and touch input into lane
 * changes and gameplay messages, raises speed toward the car's maximum, and checks for a crash
 * with the car ahead. It counts the cars it crashes into by type, keeps a count-sorted list for
 * the hit list, and snapshots the run's state when the player's own car crashes. Once the wrecked
 * car has rested long enough, LateUpdate ends the game: it saves bests and totals, credits coins
 * and switches to the game-over state. If the car is destroyed first, OnDestroy credits the coins
 * instead, and the shared coinsProcessed flag makes sure coins are credited only once. Awake must
 * run before the properties that read the cached Car are used.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using EasyEditor;
using UniRx;
using InControl;

[RequireComponent(typeof(Car))]
public class PlayerCar : MonoBehaviour
{
  /// <summary>
  /// Holds a finger's id, screen position and real time at touch start, so later Moved and Ended
  /// phases can measure the swipe vector and the tap duration.
  /// </summary>
  struct TouchInfo
  {
    public int touchId;
    public Vector2 startPos;
    public float startTime;

    public TouchInfo(int touchId, Vector2 startPos, float startTime)
    {
      this.touchId = touchId;
      this.startPos = startPos;
      this.startTime = startTime;
    }
  }

  /// <summary>
  /// A car type and how many of it were hit; being a struct, list entries are copied out, changed
  /// and written back.
  /// </summary>
  public struct CrashedCar
  {
    public string type;
    public ELong num;
  }

  public static readonly float msDefaultCameraDistance = -8.5f;

  [InspectorAttribute(group = "Prefab Settings")]
  public float cameraDistance = msDefaultCameraDistance;

  public float defaultCameraDistance = msDefaultCameraDistance;
  /// <summary>
  /// Reset to the default every LateUpdate after the lerp, so any other target lasts only while it
  /// is set again each frame.
  /// </summary>
  [HideInInspector] public float cameraTargetDistance = msDefaultCameraDistance;

  [InspectorAttribute(group = "Player Settings")]
  [ReadOnly]
  public UnlockableCarInfo unlockable;
  private Car mCar;
  private List<TouchInfo> mTouches = new List<TouchInfo>();
  /// <summary>
  /// Pixels a touch must travel to count as a swipe; it is compared squared, so 15 means a squared
  /// length over 225.
  /// </summary>
  private float minMove = 15;
  /// <summary>
  /// Real time of the last swipe; a touch that ends within 0.3 s after it is not treated as a tap.
  /// </summary>
  private float mLastSwipeAction = 0;
  private int soundId = 0;
  /// <summary>
  /// The wrecked car counts as resting once its speed stays below mRestVel for longer than
  /// mRestMinTime seconds (2 and 2 here).
  /// </summary>
  private float mRestVel = 2.0f;
  private float mRestCounter = 0;
  private float mRestMinTime = 2;
  /// <summary>
  /// Last speed set by the speed ramp; EnableSpeedControl restores it to the car.
  /// </summary>
  private float mSpeed = 0;
  private bool mSpeedControl = true;
  public bool treeCrashed;

  public string modelName
  {
    get { return unlockable.modelName; }
  }

  public int unlockPrice
  {
    get { return unlockable.unlockPrice; }
  }

  public float speedGainPerMinute
  {
    get { return mCar.carInfo.speedGainPerMinute; }
  }

  public float maxSpeed
  {
    get { return mCar.carInfo.maxSpeed; }
  }

  public float damageMultiplicatorPosFact
  {
    get { return mCar.carInfo.damageMultiplicatorPosFact; }
  }

  [HideInInspector] public ReactiveProperty<bool> hasAction = new ReactiveProperty<bool>(false);

  [HideInInspector] public ReactiveProperty<float> damageCaused = new ReactiveProperty<float>(0);

  [HideInInspector]
  public ELong coinsCollected
  {
    get { return coinsCollectedRProp.Value; }
    set { coinsCollectedRProp.Value = value; }
  }

  [HideInInspector] public ReactiveProperty<ELong> coinsCollectedRProp = new ReactiveProperty<ELong>(0);

  [HideInInspector] public ELong coinsEarned = 0;
  [HideInInspector] public ELong coinsEarnedInGame = 0;
  public float raceStartDuration = 2.6f;

  /// <summary>
  /// Sorted by count, highest first, for the hit list; mActualCarsCrashed keeps first-seen order
  /// and is snapshotted when the player crashes.
  /// </summary>
  private List<CrashedCar> mCarsCrashed = new List<CrashedCar>();
  private List<CrashedCar> mActualCarsCrashed = new List<CrashedCar>();

  public Material material;
  private ELong numWoodTrucks = 0;
  private ELong numCarsUnderwater = 0;
  private static string[] sportcars = new string[] { "Atilog", "Cubara", "Liga" };

  /// <summary>
  /// Sets _Color on every material of every renderer under mesh, and does nothing unless the
  /// material field is assigned. In Unity, Renderer.materials hands back per-renderer instances, so
  /// shared material assets keep their color.
  /// </summary>
  private void SetColor(GameObject mesh, Color c)
  {
    if (mesh != null && material != null)
    {
      foreach (Renderer r in mesh.GetComponentsInChildren<Renderer>())
      {
        foreach (Material m in r.materials) m.SetColor("_Color", c);
      }
    }
  }

  float materialDefaultBrightness = 0.75f;
  float materialDeactiveBrightness = 0.3f;

  /// <summary>
  /// Unlocked cars are tinted grey 0.75 and locked ones a darker 0.3.
  /// </summary>
  public void UpdateMaterial(GameObject mesh)
  {
    float b = IsUnlocked ? materialDefaultBrightness : materialDeactiveBrightness;
    SetColor(mesh, new Color(b, b, b, 1));
  }


  /// <summary>
  /// Every call counts toward crashesTotal, even one with an empty type. carType is tallied in both
  /// lists, while actualCarType decides the sports-car and wood-truck counts. For example, with
  /// [A:3, B:3, C:2], one hit on C makes it 3 and it stays third because ties do not swap; a second
  /// hit makes it 4 and it moves to the front.
  /// </summary>
  public void CarCrashed(string carType, string actualCarType)
  {
    ++crashesTotal;
    if (string.IsNullOrEmpty(carType)) return;

    // A linear search; idx equal to Count afterwards means the type is new.
    int idx = 0;
    while (idx < mActualCarsCrashed.Count)
    {
      var it = mActualCarsCrashed[idx];
      if (it.type == carType) break;
      idx++;
    }

    if (idx < mActualCarsCrashed.Count)
    {
      // The struct is copied, so the changed copy has to be written back to the list.
      CrashedCar l = mActualCarsCrashed[idx];
      l.num = l.num + 1;
      mActualCarsCrashed[idx] = l;
    }
    else
    {
      CrashedCar l;
      l.type = carType;
      l.num = 1;
      mActualCarsCrashed.Add(l);
    }

    if (Array.Exists(sportcars, element => element == actualCarType))
    {
      int numSportCarsCrashed = 0;
      idx = 0;
      while (idx < mActualCarsCrashed.Count)
      {
        if (Array.Exists(sportcars, element => element == mActualCarsCrashed[idx].type))
        {
          numSportCarsCrashed += (int)mActualCarsCrashed[idx].num;
        }
        idx++;
      }
    }

    if (actualCarType == "WoodTruck")
    {
      numWoodTrucks += 1;
    }

    idx = 0;
    while (idx < mCarsCrashed.Count)
    {
      var it = mCarsCrashed[idx];
      if (it.type == carType) break;
      idx++;
    }

    if (idx < mCarsCrashed.Count)
    {
      CrashedCar l = mCarsCrashed[idx];
      l.num = l.num + 1;
      mCarsCrashed[idx] = l;
    }
    else
    {
      CrashedCar l;
      l.type = carType;
      l.num = 1;
      mCarsCrashed.Add(l);
    }

    // The hit list receives the new count before the reorder, while idx still points at the
    // updated entry.
    if (HitList.Instance != null)
    {
      HitList.Instance.UpdateHitList(carType, (int)mCarsCrashed[idx].num);
    }

    // One insertion-sort pass that moves the updated entry up while it outnumbers its neighbour,
    // which keeps the list in descending order.
    while (idx > 0 && mCarsCrashed[idx - 1].num < mCarsCrashed[idx].num)
    {
      CrashedCar l = mCarsCrashed[idx];
      mCarsCrashed[idx] = mCarsCrashed[idx - 1];
      mCarsCrashed[idx - 1] = l;
      idx--;
    }

    if (HitList.Instance != null)
    {
      HitList.Instance.UpdateHitListOrder(mCarsCrashed);
    }
  }

  [HideInInspector] public int carsInWater = 0;
  [HideInInspector] public int treesCrashed = 0;
  [HideInInspector] public int crashesWithPlayer = 0;
  [HideInInspector] public int crashesActive = 0;
  [HideInInspector] public int crashesTotal = 0;
  private float mGameTime = 0;
  public PlayerCar()
  {
  }

  /// <summary>
  /// Guards ProcessCoins so the game-over path and OnDestroy never both credit coins.
  /// </summary>
  bool coinsProcessed = false;

  [HideInInspector] public long conesCollected = 0;
  [HideInInspector] public int policeEscape = 0;

  /// <summary>
  /// Caches the Car that most properties here depend on. It shows the move tooltip until
  /// PlayerPrefs records it as seen, and rebroadcasts the game-start event as an OnGameStart
  /// message to this GameObject's components. AddTo(this) ties the subscription to this component's
  /// lifetime.
  /// </summary>
  void Awake()
  {
    mCar = GetComponent<Car>();
    if (mCar.engineAudioSource != null)
    {
      mCar.engineAudioSource.volume = 0.25f;
    }


    if (PlayerPrefs.GetInt(TooltipName, 0) == 0 && Tooltip.Instance != null)
    {
      if (GamePlatform.IsButtonRemoteTV)
      {
        Tooltip.Instance.tooltip = (TooltipName + "_TV").l();
      }
      else
      {
        Tooltip.Instance.tooltip = (TooltipName).l();
      }
      mMoveTooltipShown = true;
    }
    conesCollected = PlayerData.Instance.ConesCollected.Value;

    if (Application.isPlaying)
    {
      GameSceneManager.Instance
      .SelectMany(manager => manager.OnGameStart)
        .Subscribe(_ =>
        {
          SendMessage("OnGameStart", null, SendMessageOptions.DontRequireReceiver);
        }).AddTo(this);
    }
  }

  private float mMultiplicatorReducer;

  public float MultiplicatorReducer
  {
    get { return mMultiplicatorReducer; }
    set { mMultiplicatorReducer = value; }
  }

  public float DamageMultiplicator
  {
    // For example, a scored position of 500, a reducer of 100 and a factor of 0.002 give 1 + 400 ×
    // 0.002 = 1.8.
    get { return 1f + (mCar.ScoredBahnPosition-mMultiplicatorReducer) * damageMultiplicatorPosFact; }
  }

  public int CoinsFact
  {
    // BuildAnalyticsArgs divides by this, so analytics record coins without the doubler.
    get { return PlayerData.Instance.CoinDoubler ? 2 : 1; }
  }

  public AudioSource engineStartAudioSource;
  public AudioClip engineStartSound;
  public AudioClip engineLoopSound;
  /// <summary>
  /// Counted in samples at 44.1 kHz: DoPlayStartEngineSound divides it by 44100, so 22050 waits 0.5
  /// s.
  /// </summary>
  public int engineLoopDelay = 0;

  public AudioClip raceStartSound;

  bool mMoveTooltipShown = false;
  float mTimeOfPlayerCrash = 0;
  CrashedCar[] mActualCarsCrashedPrePlayerCrash;
  float mDamageCausedPrePlayerCrash = 0;
  int mDynamiteUsed = 0;
  bool mCheckForDive;
  private static readonly string TooltipName = "MoveTooltip";

  /// <summary>
  /// Only a successful hide marks the tooltip as seen. OnCrashed passes false, so the tooltip shows
  /// again next run.
  /// </summary>
  private void HideTooltip(bool success = true)
  {
    if (mMoveTooltipShown)
    {
      if (success)
      {
        PlayerPrefs.SetInt(TooltipName, 1);
      }
      Tooltip.DestroyTooltip();
      mMoveTooltipShown = false;
    }
  }

  /// <summary>
  /// Types must be distinct, because Hashtable.Add throws on a repeated key; the lists built by
  /// CarCrashed hold each type once.
  /// </summary>
  Hashtable GetCrashedCarList(CrashedCar[] lst)
  {
    Hashtable result = new Hashtable();
    for (int idx = 0; idx < lst.Length; ++idx)
    {
      result.Add(lst[idx].type, (long)lst[idx].num);
    }
    return result;
  }

  string GetCrashedCarString(CrashedCar[] lst)
  {
    // Flattens the pairs, so [{A,2},{B,1}] becomes "A,2,B,1".
    return string.Join(",", lst.SelectMany((CrashedCar l) => new string[] { l.type, l.num.ToString() }).ToArray());
  }

  /// <summary>
  /// A car with a Tank component reads and writes a separate best-crash value.
  /// </summary>
  PlayerValue GetBestCrashProperty()
  {
    if (GetComponent<Tank>() != null)
    {
      return PlayerData.Instance.BestCrashSecret;
    }
    else
    {
      return PlayerData.Instance.BestCrash;
    }
  }

  bool horizontalSnap;

  /// <summary>
  /// Resets the per-run counters and loads the saved wood-truck and underwater totals, which the
  /// game-over path later writes back as running totals. Wheel mesh controllers stay off until
  /// OnCrashed turns them on.
  /// </summary>
  void Start()
  {
    damageCaused.Value = 0;
    cameraDistance = defaultCameraDistance;
    crashesActive = 0;
    crashesTotal = 0;
    treeCrashed = false;

    numWoodTrucks = PlayerData.Instance.numWoodTrucks.Value;
    numCarsUnderwater = PlayerData.Instance.numCarsUnderwater.Value;

    foreach (WheelMeshController wmc in GetComponentsInChildren<WheelMeshController>()) wmc.enabled = false;

    Rigidbody rb = GetComponent<Rigidbody>();
    if (rb != null) rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
  }

  /// <summary>
  /// Runs only when the active car is destroyed after it has moved. If no game over has credited
  /// coins yet, it logs the end as not finished and credits and saves them here.
  /// </summary>
  void OnDestroy()
  {
    if (GameSceneManager.Active != null && GameSceneManager.Active.playerCar.Value == this && mCar.BahnPosition > 0)
    {
      if (!coinsProcessed)
      {
        var args = BuildAnalyticsArgs();
        AnalyticsProvider.LogGameEndWithArgs("default", mCar.BahnPosition, false, args);
        ProcessCoins();
      }
      GameSceneManager.Active.playerCar.Value = null;
    }
  }

  private Dictionary<string, object> BuildAnalyticsArgs()
  {
    Dictionary<string, object> args = new Dictionary<string, object>();
    args["car"] = modelName;
    args["num"] = (int)PlayerData.Instance.GamesPlayed.TotalValue;
    args.Add("c", (int)coinsCollected / CoinsFact);
    args.Add("nc", crashesTotal);
    args.Add("d", (int)damageCaused.Value);
    args.Add("t", (int)mGameTime);
    if (mCar.HasCrashed)
    {
      args.Add("tc", (int)mTimeOfPlayerCrash);
    }
    return args;
  }

  /// <summary>
  /// Credits collected plus earned coins and sets the flag right after, so a second call does
  /// nothing. Tutorial runs do not add to total game time. The game-over path passes false because
  /// it synchronizes on its own afterwards.
  /// </summary>
  void ProcessCoins(bool saveVault = true)
  {
    if (coinsProcessed) return;

    PlayerData.Instance.Coins.CreditAmount((long)coinsCollected + (long)coinsEarned);
    coinsProcessed = true;
    PlayerData.Instance.CoinsEarned.AddAmount((long)coinsCollected + (long)coinsEarned);
    PlayerData.Instance.CoinsCollected.AddAmount((long)coinsCollected);
    PlayerData.Instance.GamesPlayed.AddAmount(1);
    if (mCar.Autobahn == null || !mCar.Autobahn.tutorialMode)
    {
      PlayerData.Instance.GameTime.AddAmount((long)mGameTime);
    }
    double coinsPerMinute = (double)(PlayerData.Instance.CoinsEarned.TotalValue)/(PlayerData.Instance.GameTime.TotalValue/60.0);

    if (saveVault)
    {
      PlayerData.Instance.Synchronize();
    }
  }

  public void MakeActive()
  {
    GameSceneManager.Active.playerCar.Value = this;
  }

  /// <summary>
  /// Raises the best distance only when it is beaten, while every run's distance adds to the total.
  /// </summary>
  public void UpdateStats()
  {
    long best = PlayerData.Instance.Best.ValueLong;
    long distance = (long)mCar.ScoredBahnPosition;
    if (distance > best)
    {
      PlayerData.Instance.Best.Value = distance;
    }
    PlayerData.Instance.Total.AddAmount(distance);
    PlayerData.Instance.ConesCollected.Value = conesCollected;
  }

  public bool IsActivePlayerCar
  {
    get
    {
      return GameSceneManager.Active != null && GameSceneManager.Active.playerCar.Value == this;
    }
  }

  public float ControlledSpeed
  {
    get
    {
      return mSpeed;
    }
  }

  /// <summary>
  /// Does nothing if already enabled; otherwise it puts the car back to the last ramped speed and
  /// drops any speed set while control was off.
  /// </summary>
  public void EnableSpeedControl()
  {
    if (mSpeedControl) return;
    mCar.speed = mSpeed;
    mSpeedControl = true;
  }

  public void DisableSpeedControl()
  {
    mSpeedControl = false;
  }

  public bool SpeedControlEnabled
  {
    get
    {
      return mSpeedControl;
    }
  }

  public Car car
  {
    get
    {
      return mCar;
    }
  }

  public static PlayerCar active
  {
    get
    {
      return GameSceneManager.Active == null ? null : GameSceneManager.Active.playerCar.Value;
    }
  }

  public bool IsUnlocked
  {
    get
    {
      // A car priced zero or below counts as unlocked without being bought.
      return unlockPrice <= 0 || PlayerData.Instance.IsItemUnlocked(unlockable.itemId);
    }
  }

  [HideInInspector]
  public float globalMaxPeakAltitude;

  public Explosion tntExplosion;

  /// <summary>
  /// Works only after the player has crashed and while time is not frozen. It detonates at the
  /// crash camera's target if there is one, otherwise at this car, and spends one dynamite; with
  /// none left it plays a failure sound.
  /// </summary>
  void ExplodeTNT()
  {
    if (!car.HasCrashed) return;

    if (Time.timeScale == 0) return;

    long cnt = PlayerData.Instance.Dynamite.TotalValue;
    if (cnt > 0)
    {
      Transform t = transform;
      CrashCamController ccc = CrashCamController.Instance;
      if (ccc.target != null) t = ccc.target;
      Instantiate(tntExplosion, t.position, Quaternion.identity);
      PlayerData.Instance.Dynamite.DebitAmount(1);
      mDynamiteUsed += 1;
      AnalyticsProvider.CustomEvent("dynamite.used");
    }
    else
    {
      MasterAudio.PlaySound(MasterAudio.SoundType.FailedSound);
    }
  }

  /// <summary>
  /// Returns -1 when the finger is not tracked.
  /// </summary>
  int FindTouch(int touchId)
  {
    for (int i = 0, icnt = mTouches.Count; i < icnt; ++i)
    {
      if (mTouches[i].touchId == touchId) return i;
    }
    return -1;
  }

  /// <summary>
  /// A reused finger id replaces its old entry, so each finger has at most one entry.
  /// </summary>
  void AddTouch(TouchInfo touch)
  {
    int idx = FindTouch(touch.touchId);
    if (idx != -1)
    {
      mTouches[idx] = touch;
    }
    else
    {
      mTouches.Add(touch);
    }
  }

  void RemoveTouch(int touchId)
  {
    for (int i = 0, icnt = mTouches.Count; i < icnt; ++i)
    {
      if (mTouches[i].touchId == touchId)
      {
        mTouches.RemoveAt(i);
        break;
      }
    }
  }

  /// <summary>
  /// The steering analytics event is sent once per car instance.
  /// </summary>
  void HandleSteer()
  {
    HideTooltip();
    if (!mHasSteered)
    {
      AnalyticsProvider.CustomEvent("player.steered");
    }
    mHasSteered = true;
  }

  bool mHasSteered;

  /// <summary>
  /// DoUpdate runs for every car instance; everything after the active-car check is for the active
  /// player only. The ramp adds speedGainPerMinute / 60 per second: a gain of 6 adds 0.1 per
  /// second, about 0.0017 per frame at 60 fps, capped at maxSpeed.
  /// </summary>
  void Update()
  {
    mCar.DoUpdate(TimeManager.smoothDeltaTime);

    if (GameSceneManager.Active == null || GameSceneManager.Active.playerCar.Value != this) return;

    if (GameSceneManager.GameStarted)
    {
      mGameTime += Time.deltaTime;
    }

    if (mCar.Autobahn != null && !mCar.HasCrashed && mSpeedControl)
    {
      mCar.speed += speedGainPerMinute / 60f * Time.deltaTime;
      if (mCar.speed > maxSpeed) mCar.speed = maxSpeed;
      mSpeed = mCar.speed;
    }

    // No input is read until the car has a positive track position.
    if (mCar.BahnPosition <= 0) return;

    if (TimeManager.IsPaused || GameSceneManager.Paused) return;


    if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow) || InputManager.ActiveControllerDevice.GetControl(InputControlType.DPadLeft).WasPressed || InputManager.ActiveControllerDevice.LeftStickLeft.WasPressed)
    {
      horizontalSnap = true;
      mCar.ChangeLane(-1);
      HandleSteer();
    }

    if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow) || InputManager.ActiveControllerDevice.GetControl(InputControlType.DPadRight).WasPressed || InputManager.ActiveControllerDevice.LeftStickRight.WasPressed)
    {
      horizontalSnap = true;
      mCar.ChangeLane(1);
      HandleSteer();
    }

    if (Input.GetAxis("Horizontal") == 0)
    {
      horizontalSnap = false;
    }

    // Action1, Action3 and the right trigger also appear in the next check, so one press sends
    // HandleTap and tries to explode TNT in the same frame.
    if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveControllerDevice.GetControl(InputControlType.DPadUp).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed || InputManager.ActiveControllerDevice.RightTrigger.WasPressed)
    {
      SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
    }

    if (Input.GetKeyDown(KeyCode.Return) || InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed || InputManager.ActiveControllerDevice.RightTrigger.WasPressed)
    {
      ExplodeTNT();
    }

    // Touch is read everywhere except on TVs, with Apple TV as the one TV that still gets it.
    if (!GamePlatform.IsTV || GamePlatform.isAppleTV)
    {
      for (int i = 0; i < Input.touchCount; ++i)
      {
        Touch touch = Input.GetTouch(i);
        if (touch.phase == TouchPhase.Began)
        {
          float time = Time.realtimeSinceStartup;
          AddTouch(new TouchInfo(touch.fingerId, touch.position, time));
        }
        else if (touch.phase == TouchPhase.Moved)
        {
          int idx = FindTouch(touch.fingerId);
          if (idx != -1)
          {
            TouchInfo info = mTouches[idx];
            Vector2 vec = touch.position - info.startPos;
            // && binds tighter than ||, so on Apple TV any movement at all counts as a swipe.
            if (vec.sqrMagnitude > minMove * minMove || GamePlatform.isAppleTV && vec.sqrMagnitude > 0)
            {
              // A mostly horizontal swipe changes lane. A mostly vertical swipe sends OnSwipeUp
              // only when y grows, which in Unity screen space means upward; a downward swipe
              // still uses up the touch.
              if (Mathf.Abs(vec.x) > Mathf.Abs(vec.y))
              {
                if (vec.x < 0)
                {
                  mCar.ChangeLane(-1);
                }
                else
                {
                  mCar.ChangeLane(1);
                }
                HideTooltip();
              }
              else if (vec.y > 0)
              {
                SendMessage("OnSwipeUp", SendMessageOptions.DontRequireReceiver);
              }

              // Dropping the touch makes one swipe act only once, and its later Ended phase finds
              // no entry, so it cannot also become a tap.
              mTouches.RemoveAt(idx);
              mLastSwipeAction = Time.realtimeSinceStartup;
            }
          }
        }
        else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
          int idx = FindTouch(touch.fingerId);
          if (idx != -1)
          {
            TouchInfo info = mTouches[idx];

            // side is 0 and space is 0.2, so taps count only away from the top and bottom 20% of
            // the screen: on a 1000-pixel-high screen, y must be between 200 and 800. Apple TV
            // skips this zone check.
            float space = 0.2f;
            float side = 0;
            if (GamePlatform.isAppleTV || info.startPos.x > Screen.width * side && info.startPos.x < Screen.width * (1f - side) &&
                info.startPos.y > Screen.height * space && info.startPos.y < Screen.height * (1f - space))
            {
              float time = Time.realtimeSinceStartup;

              // A tap must last under 0.3 s and end more than 0.3 s after the last swipe.
              if (time - info.startTime < 0.3f &&
                  time - mLastSwipeAction > 0.3f)
              {
                if (touch.tapCount == 2)
                {
                  SendMessage("HandleDoubleTap", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                  SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
                }
              }
            }

            mTouches.RemoveAt(idx);
          }
        }
      }


      // Removes tracked fingers that are no longer reported without an Ended or Canceled phase;
      // the loop runs backwards so RemoveAt skips no entry.
      if (mTouches.Count > Input.touchCount)
      {
        for (int i = mTouches.Count - 1; i >= 0; --i)
        {
          TouchInfo info = mTouches[i];
          int touchId = info.touchId;
          bool exists = false;
          for (int t = 0; !exists && t < Input.touchCount; ++t)
          {
            Touch touch = Input.GetTouch(t);
            if (touch.fingerId == touchId)
            {
              exists = true;
            }
          }
          if (!exists)
          {
            mTouches.RemoveAt(i);
          }
        }
      }
    }
  }

  public void StopEngineStartEngineSound()
  {
    engineStartAudioSource.Stop();
  }

  void LateUpdate()
  {
    // Eases toward the target at a 0.75 × deltaTime fraction each frame, about 1.25% per frame at
    // 60 fps.
    cameraDistance = Mathf.Lerp(cameraDistance, cameraTargetDistance, Time.deltaTime * 0.75f);
    cameraTargetDistance = defaultCameraDistance;

    // The car ahead is checked only while the player is not changing lane.
    if (mCar.Autobahn != null && !mCar.HasCrashed &&
        mCar.ChangingLane == 0)
    {
      Lane playerLane = mCar.Autobahn.GetLane(mCar.Lane);
      if (playerLane != null)
      {
        Car nextCar = playerLane.GetNextCar(mCar.BahnPosition);
        mCar.CheckCrashWithNextCar(nextCar);
      }
    }

    if (car.HasCrashed)
    {
      // The rest timer restarts whenever speed reaches mRestVel, so only an unbroken slow stretch
      // ends the game.
      float sqrVel = GetComponent<Rigidbody>().velocity.sqrMagnitude;

      if (sqrVel >= mRestVel * mRestVel)
      {
        mRestCounter = 0;
      }
      else
      {
        mRestCounter += Time.deltaTime;
      }



      bool doEnd = false;
      if (!GameSceneManager.GameOver)
      {
        // Game over needs no crash reported since the last frame, more than mRestMinTime at rest,
        // no notification queued or showing, and the crash camera's value under 30000.
        if ((crashesActive == 0 && mRestCounter > mRestMinTime && !NotificationPanel.NotificationQueuedOrShowing && CrashCamController.Instance.mostInterstingVal < 30000f)
        || doEnd)
        {
          Fabric.Crashlytics.Crashlytics.SetKeyValue("gameState", "gameOver");
          var args = BuildAnalyticsArgs();
          AnalyticsProvider.LogGameEndWithArgs("default", mCar.BahnPosition, true, args);

          GameScene.LogEvent(
            "GameOver",
            "car", modelName,
            "coins", coinsCollected.ToString());

          PlayerValue bestCrash = GetBestCrashProperty();
          long damage = (long)damageCaused.Value;

          if (damage > bestCrash.Value)
          {
            bestCrash.Value = damage;
          }

          SocialManager.Instance.ReportScore("best", damage);

          PlayerData.Instance.TotalCrashValue.AddAmount(damage);
          float trc = PlayerData.Instance.TotalCrashValue.TotalValue;

          PlayerData.Instance.numWoodTrucks.Value = (long)numWoodTrucks;
          // The saved underwater total also adds the cars drowned this run.
          PlayerData.Instance.numCarsUnderwater.Value = (long)(numCarsUnderwater + carsInWater);
          UpdateStats();

          // The run's earned coins are copied before ProcessCoins sets coinsProcessed, which keeps
          // OnDestroy from crediting them again. Synchronize follows below because false skips the
          // save here.
          coinsEarnedInGame = coinsEarned;
          
          ProcessCoins(false);
          treeCrashed = false;
          GameSceneManager.Active.StateMachine.ChangeState(GameState.GameOver);
          GameScene.CacheInterstitial();

          PlayerData.Instance.Synchronize();
        }
      }
      // Reset every frame while crashed, so the zero test sees only crashes reported since the
      // previous LateUpdate.
      crashesActive = 0;
    }
  }

  /// <summary>
  /// Turns on the wheels still attached and gives them mesh colliders. It records the time, damage
  /// and crash list at the moment of the player's crash, and tells the crash camera where the crash
  /// happened.
  /// </summary>
  void OnCrashed()
  {
    int numWheels = 0;

    foreach (WheelMeshController wmc in GetComponentsInChildren<WheelMeshController>())
    {
      if (!wmc.isDetached)
      {
        wmc.enabled = true;
        wmc.CreateMeshCollider();
      }
    }

    HideTooltip(false);

    mTimeOfPlayerCrash = mGameTime;
    mDamageCausedPrePlayerCrash = damageCaused.Value;
    mActualCarsCrashedPrePlayerCrash = mActualCarsCrashed.ToArray();

    AnalyticsProvider.CustomEvent("player.crashed");

    GameScene.LogEvent("PlayerCrashed");
    CrashCamController ccc = CrashCamController.Instance;
    ccc.crashStarted = true;
    ccc.playerPosition = transform.position;

    StartCoroutine(TakeScreenshot());

    hasAction.Value = false;
  }

  IEnumerator TakeScreenshot()
  {
    // Waits five physics steps, 0.1 s at a 0.02 fixed step, before queuing the screenshot.
    yield return new WaitForSeconds(Time.fixedDeltaTime * 5);
    GameCamera gameCamera = GameCamera.Instance;
    if (gameCamera != null) gameCamera.screenshotQueued = true;
  }

  /// <summary>
  /// Plays the one-shot start clip, then after engineLoopDelay switches to the looping clip on the
  /// second source. soundId acts as a token: if the sound is started again during the wait, the
  /// older coroutine's sid no longer matches and it does not start the loop.
  /// </summary>
  IEnumerator DoPlayStartEngineSound()
  {
    if (AudioVolumeController.Active == null)
    {
      AudioListener.volume = GameSettings.MaxVolume;
    }
    yield return new WaitForSeconds(0.5f);
    if (AudioVolumeController.Active == null)
    {
      AudioListener.volume = GameSettings.MaxVolume;
    }
    if (!GameSceneManager.GameStarted)
    {
      int sid = ++soundId;
      GetComponent<AudioSource>().volume = 0.25f;
      GetComponent<AudioSource>().loop = false;
      GetComponent<AudioSource>().clip = engineStartSound;
      GetComponent<AudioSource>().Play();
      yield return new WaitForSeconds(engineLoopDelay / 44100f);
      if (sid == soundId && !GameSceneManager.GameStarted)
      {
        engineStartAudioSource.volume = 0.25f;
        engineStartAudioSource.loop = true;
        engineStartAudioSource.clip = engineLoopSound;
        engineStartAudioSource.Play();
        // Stops the start clip only if it is still the clip, since PlayStartRaceSound may have
        // replaced it.
        if (GetComponent<AudioSource>().clip == engineStartSound)
          GetComponent<AudioSource>().Stop();
      }
    }
  }

  public void PlayStartEngineSound()
  {
    StartCoroutine(DoPlayStartEngineSound());
  }

  public void PlayStartRaceSound()
  {
    GetComponent<AudioSource>().volume = 1.0f;
    GetComponent<AudioSource>().loop = false;
    GetComponent<AudioSource>().clip = raceStartSound;
    GetComponent<AudioSource>().Play();
  }

  public void CheckForDiveBuddy()
  {
    mCheckForDive = true;
  }

  public void CarDrowned()
  {
    carsInWater += 1;
  }

  /// <summary>
  /// True while any listed car is still locked.
  /// </summary>
  public static bool CanTestDriveCar()
  {
    string[] testableCars = new string[] { "Coupe", "CopCar", "Pickup", "IceTruck", "Hackervan", "Hovercraft" };

    for (int i = 0; i < testableCars.Length; ++i)
    {
      if (!PlayerData.Instance.IsItemUnlocked(UnlockableCarInfo.ksItemIdPrefix + testableCars[i]))
        return true;
    }

    return false;
  }

  public static readonly string[] ksTestableCars = new string[] { "Coupe", "CopCar", "Pickup", "IceTruck", "Hackervan", "Hovercraft" };

  /// <summary>
  /// Picks a locked test car with weight 1 / unlockPrice, so cheaper cars come up more often. With
  /// locked prices 1000 and 4000, the weights are 0.001 and 0.00025 out of 0.00125, so the cheaper
  /// car is picked 80% of the time. With every car unlocked the total is 0 and any listed car is
  /// picked uniformly.
  /// </summary>
  public static PlayerCar PickRandomTestDriveCar()
  {
    double total = 0;

    int i;
    for (i = 0; i < ksTestableCars.Length; ++i)
    {
      if (!PlayerData.Instance.IsItemUnlocked(UnlockableCarInfo.ksItemIdPrefix + ksTestableCars[i]))
        total += 1.0 / MainMenu.Instance.GetCarPrefab(ksTestableCars[i]).unlockPrice;
    }

    double r = UnityEngine.Random.value * total;

    if (total <= 0)
    {
      return MainMenu.Instance.GetCarPrefab(ksTestableCars[UnityEngine.Random.Range(0, ksTestableCars.Length)]);
    }
    
    double t = 0;
    for (i = 0; i < ksTestableCars.Length; ++i)
    {
      if (!PlayerData.Instance.IsItemUnlocked(UnlockableCarInfo.ksItemIdPrefix + ksTestableCars[i]))
      {
        PlayerCar p = MainMenu.Instance.GetCarPrefab(ksTestableCars[i]);
        t += 1.0 / p.unlockPrice;
        if (t >= r)
          return p;
      }
    }

    // Also covers rounding that leaves t just under r after the loop.
    return MainMenu.Instance.GetCarPrefab(ksTestableCars[UnityEngine.Random.Range(0, ksTestableCars.Length)]);
  }
}
