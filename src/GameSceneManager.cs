/*
 * Runs one game scene from pre-game through play to game over. Awake registers the instance in a
 * static reactive property, allows only PreGame→Playing→GameOver, and ties the pause flag and
 * state changes to time locks, screen sleep and mixer snapshots. Start either begins the game at
 * once or, after one frame, lets the screen sleep again. Once the Autobahn is ready,
 * TriggerGameStart spawns the player car, enters Playing and lifts the delayed first frame. At
 * game over, the rewarded video controller gets GameOverProcessed as its callback, which fires
 * OnGameOverProcessed once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using EasyEditor;
using Solvaro;

/// <summary>
/// Awake and WaitAndTriggerStart use GetComponent&lt;SceneManager&gt;() without a null check, which
/// RequireComponent allows. ExecuteInEditMode also runs the callbacks in the editor, so Awake and
/// Start check Application.isPlaying.
/// </summary>
[RequireComponent(typeof(SceneManager))]
[ExecuteInEditMode]
public class GameSceneManager : MonoBehaviour
{
	/// <summary>
	/// Holds the scene manager that is currently active. Awake sets it and OnDestroy clears it, but
	/// only while it still points to that instance.
	/// </summary>
	private static ReactiveProperty<GameSceneManager> msActive = new ReactiveProperty<GameSceneManager>();

	[FormerlySerializedAs("m_GameManager")]
	[Inspector(group = "General")]
	[SerializeField]
	private GameDataManager m_GameData;
	[SerializeField]
	private AudioMixerSnapshot m_PlayingMixer;
	[SerializeField]
	private AudioMixerSnapshot m_PausedMixer;
	[SerializeField]
	private float m_MixerFadeTime = 0.5f;
	[SerializeField]
	private string m_GameStartAudio;

	[SerializeField]
	private Autobahn m_Autobahn;
	[SerializeField]
	private bool m_TriggerStart;
	[SerializeField]
	[Inspector(group = "Game Start")]
	private float m_StartPosition;
	[SerializeField]
	private int m_StartLane = 3;
	[SerializeField]
	private int m_TutorialStartLane = 3;

	/// <summary>
	/// Starts in PreGame. Awake allows only PreGame→Playing and Playing→GameOver, so a finished
	/// game cannot return to Playing.
	/// </summary>
	private ReactiveStateMachine<GameState> mStateMachine = new ReactiveStateMachine<GameState>(GameState.PreGame);
	private ReactiveBinaryState mPause = new ReactiveBinaryState(false);
	/// <summary>
	/// Keeps GameOverProcessed idempotent, so the subject emits true at most once before it
	/// completes.
	/// </summary>
	private bool mGameOverProcessed = false;
	private Subject<bool> mGameOverProcessedSubject = new Subject<bool>();

	private List<string> mQueuedAchievements = new List<string>();

	[HideInInspector]
	public ReactiveProperty<PlayerCar> playerCar = new ReactiveProperty<PlayerCar>();

	// ========================================
	// Properties
	// ========================================
	public static GameSceneManager Active
	{
		get { return msActive.Value; }
	}

	public static IObservable<GameSceneManager> Instance
	{
		get
		{
			// Waits for the first non-null active instance, emits it and completes. A
			// ReactiveProperty hands its current value to new subscribers, so an instance that
			// already exists is delivered immediately.
			return msActive.Where(instance => instance != null).First();
		}
	}

	public bool TriggerStart
	{
		get { return m_TriggerStart; }
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the queue.
	/// </summary>
	public string[] QueuedAchievements
	{
		get { return mQueuedAchievements.ToArray(); }
	}

	public AudioMixerSnapshot PlayingMixer
	{
		get { return m_PlayingMixer; }
	}

	public AudioMixerSnapshot PausedMixer
	{
		get { return m_PausedMixer; }
	}

	public ReactiveStateMachine<GameState> StateMachine
	{
		get { return mStateMachine; }
	}

	public IBinaryStateObservable Pause
	{
		get { return mPause; }
	}

	/// <summary>
	/// True in both Playing and GameOver. False when no instance is active.
	/// </summary>
	public static bool GameStarted
	{
		get
		{
			GameSceneManager instance = Active;

			return instance != null && instance.mStateMachine.CurrentState != GameState.PreGame;
		}
	}

	public static bool GameOver
	{
		get
		{
			GameSceneManager instance = Active;

			return instance != null && instance.mStateMachine.CurrentState == GameState.GameOver;
		}
	}

	public static bool Paused
	{
		get
		{
			GameSceneManager instance = GameSceneManager.Active;

			return instance != null && instance.Pause.Enabled;
		}
	}

	public IObservable<GameState> OnGameStart
	{
		get { return mStateMachine.OnStateEnter(GameState.Playing); }
	}

	public IObservable<GameState> OnGameOver
	{
		get { return mStateMachine.OnStateEnter(GameState.GameOver); }
	}

	/// <summary>
	/// Emits true once and then completes. A later subscriber to a completed Subject receives only
	/// the completion.
	/// </summary>
	public IObservable<bool> OnGameOverProcessed
	{
		get { return mGameOverProcessedSubject; }
	}

	// ========================================
	// Private Methods
	// ========================================
	private void Awake()
	{
		if (!Application.isPlaying)
			return;

		msActive.Value = this;

		m_GameData.MakeActive();

		mStateMachine.AllowTransition(GameState.PreGame, GameState.Playing);
		mStateMachine.AllowTransition(GameState.Playing, GameState.GameOver);

		// This lock is held from Awake until the SceneManager reports its first frame. The same
		// callback then fades in the playing mixer and plays the start audio.
		TimeLock initialLock = gameObject.AddComponent<TimeLock>();
		initialLock.Lock();

		SceneManager manager = GetComponent<SceneManager>();

		// When m_TriggerStart is set, the first frame is held back. WaitAndTriggerStart releases
		// it one frame after the car has spawned.
		if (m_TriggerStart)
			manager.DelayFirstFrame(true);

		manager.AfterFirstFrame.Subscribe(_ =>
		{
			initialLock.Unlock();

			if (m_PlayingMixer != null)
				m_PlayingMixer.TransitionTo(m_MixerFadeTime);

			AudioExtensions.PlayAudio(m_GameStartAudio);
		}).AddTo(this);

		// Pause and game over each get their own TimeLock component. Unpausing before the game has
		// started changes neither screen sleep nor the mixer.
		TimeLock pauseTimeLock = gameObject.AddComponent<TimeLock>();
		mPause.Changed.Subscribe((paused) =>
		{
			pauseTimeLock.SetLock(paused);

			if (paused)
			{
				ScreenLock.AllowSleep();

				if (m_PausedMixer != null)
					m_PausedMixer.TransitionTo(m_MixerFadeTime);
			}
			else if (GameStarted)
			{
				ScreenLock.StayAwake();

				if (m_PlayingMixer != null)
					m_PlayingMixer.TransitionTo(m_MixerFadeTime);
			}
		}).AddTo(this);

		OnGameStart.Subscribe(_ =>
		{
			ScreenLock.StayAwake();
		}).AddTo(this);

		TimeLock gameOverTimeLock = gameObject.AddComponent<TimeLock>();
		// Game over takes its own time lock, lets the screen sleep and switches to the paused
		// mixer. GameOverProcessed is then passed to the rewarded video controller to call when it
		// is done.
		OnGameOver.Subscribe((_) =>
		{
			gameOverTimeLock.Lock();

			ScreenLock.AllowSleep();

			if (m_PausedMixer != null)
				m_PausedMixer.TransitionTo(m_MixerFadeTime);

			RewardedVideoController.Instance.CheckAndStart(GameOverProcessed);
		}).AddTo(this);
	}

	// Use this for initialization
	private IEnumerator Start()
	{
		if (Application.isPlaying)
		{
			if(AudioVolumeController.Active == null)
				AudioListener.volume = GameSettings.MaxVolume;

			// check if we have a dev overwritten car
			Car overwritePrefab = null;

			{
				PlayerCar overwritePlayerCar = null;
				if (overwritePrefab != null)
				{
					// check if its a player car
					overwritePlayerCar = overwritePrefab.GetComponent<PlayerCar>();
					if (overwritePlayerCar == null)
					{
						// there will be traffic, so
						// we need to override the autobahn overwriteCar
						m_Autobahn.overwriteCar = overwritePrefab;
					}
				}

				// With m_TriggerStart set, the start is queued on the Autobahn at once. Otherwise
				// the method waits one frame and lets the screen sleep if the game still has not
				// started.
				if (overwritePlayerCar != null || m_TriggerStart)
				{
					TriggerGameStart(overwritePlayerCar);
				}
				else
				{
					// In case there if a delayed game start, we need to
					// wait and unlock the sleep, if we stay asleep until
					// the game triggers it keeps the lock and we must
					// unlock it manually.
					yield return null;
					if(!GameStarted)
						ScreenLock.AllowSleep();
				}
			}

		}
	}

	private void OnDestroy()
	{
		// Clears the static only if it still holds this instance, so a newer active manager is
		// left alone.
		if (msActive.Value == this)
			msActive.Value = null;
	}

	private void OnApplicationPause(bool pause)
	{
		if (!Application.isPlaying)
			return;

		// In the editor nothing happens. On a device, only the app being paused calls PauseGame,
		// and PauseGame does nothing outside Playing. Resuming the app leaves the game paused.
		if (Application.isEditor)
			return;

		if(pause)
		{		
			PauseGame();
		}
	}

	private void GameOverProcessed()
	{
		if (mGameOverProcessed)
			return;

		mGameOverProcessed = true;

		mGameOverProcessedSubject.OnNext(true);
		mGameOverProcessedSubject.OnCompleted();
	}

	private void TriggerGameStart(PlayerCar overwritePrefab)
	{
		// The spawn runs only when the Autobahn reports ready, and each ready emission repeats it.
		m_Autobahn.OnReady.Subscribe(autobahn =>
		{
			MainMenu.StartQueued = false;

			AutobahnPart part = autobahn.GetPart(m_StartPosition);

			float startLane = (float)m_StartLane;

			// Players with any recorded game time get m_StartLane. With TotalValue 0, for example
			// on a first run, m_TutorialStartLane is used.
			int initialLane = PlayerData.Instance.GameTime.TotalValue > 0 ? m_StartLane : m_TutorialStartLane;

			Dictionary<string, object> eventParams = new Dictionary<string, object>();

			Vector3 spawnPos = part.GetCarPosition(m_StartPosition, startLane);
			Quaternion spawnRot = part.GetCarRotation(m_StartPosition);

			PlayerCar playerCar = null;
			if(overwritePrefab == null)
			{
				// Spawn the player car
				CarSelection selectedCar = m_GameData.SelectedCar;
				// A test drive is for the one run that takes it.
				PlayerData.Instance.TestDrive.Value = string.Empty;
				// The test drive is cleared before the spawn, so it applies to this single run.
				playerCar = m_GameData.SpawnCar(selectedCar, spawnPos, spawnRot);

				eventParams["car"] = playerCar.unlockable.modelName;

				selectedCar.configuration.AddToEventParams(eventParams);
			}
			else
			{
				playerCar = GameObject.Instantiate(overwritePrefab, spawnPos, spawnRot);
			}

			playerCar.MakeActive();


			autobahn.InitPlayerCar(playerCar.gameObject, m_StartPosition, initialLane);

			// The state changes only after the car is spawned, made active and initialized on the
			// Autobahn, so OnGameStart subscribers run after that.
			mStateMachine.ChangeState(GameState.Playing);

			StartCoroutine(WaitAndTriggerStart());

			eventParams["num"] = (int)PlayerData.Instance.GamesPlayed.TotalValue;

			AnalyticsProvider.LogGameStartWithArgs("default", eventParams);

		}).AddTo(this);

	}

	private IEnumerator WaitAndTriggerStart()
	{
		// Waits one frame after the state change before releasing the delayed first frame.
		yield return null;
		SceneManager sceneManager = GetComponent<SceneManager>();
		GetComponent<SceneManager>().DelayFirstFrame(false);
	}

	public void PauseGame()
	{
		// Pausing is accepted only while Playing. ResumeGame has no such check.
		if (mStateMachine.CurrentState != GameState.Playing)
			return;
		
		mPause.Enable();
	}

	public void ResumeGame()
	{
		mPause.Disable();
	}

	public void QueueAchievement(string name)
	{
		// "_Reward" goes to the front of the queue and every other name is appended in order.
		// Duplicates are kept.
		if (name == "_Reward")
			mQueuedAchievements.Insert(0, name);
		else
			mQueuedAchievements.Add(name);
	}
}
