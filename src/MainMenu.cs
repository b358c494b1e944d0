using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Solvaro;

/// <summary>
/// The menu scene's controller: starts a game, opens the achievements, knows the player car
/// prefabs and which part of the menu is showing, lists the cars and power-ups in the car menu and
/// uses the one chosen there, and shows the interstitial queued by the game over screen.
/// </summary>
public class MainMenu : MonoBehaviour
{
	public enum MenuMode
	{
		Default,
		Store,
		Achievements
	}

	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	public static MainMenu Instance { get; private set; }

	/// <summary>
	/// Set when a game started from the menu loads (behind the black fade); cleared when the game
	/// scene spawns the car.
	/// </summary>
	public static bool StartQueued = false;

	/// <summary>
	/// Set by the game over screen on its way back to the menu, which then shows an interstitial.
	/// </summary>
	public static bool AdQueued = false;

	/// <summary>
	/// A test drive won by a video is waiting to be shown in the menu.
	/// </summary>
	public static bool hasTestDrive = false;

	/// <summary>
	/// Set by the crate animation that delivers the test-drive car (animation event).
	/// </summary>
	public static bool CrateAnimStarted = false;

	//---------------------------------------------------------------------
	// Members
	//---------------------------------------------------------------------
	public GameObject storePanel;
	public GameObject achievementsPanel;
	/// <summary>
	/// The car menu: the player cars, then the power-ups.
	/// </summary>
	public UnlockPanel carMenu;

	public MenuMode mode
	{
		get
		{
			if (storePanel != null && storePanel.activeInHierarchy)
				return MenuMode.Store;
			if (achievementsPanel != null && achievementsPanel.activeInHierarchy)
				return MenuMode.Achievements;
			return MenuMode.Default;
		}
	}

	/// <summary>
	/// Analytics label of the store the player is buying in: the menu part that is showing.
	/// </summary>
	public static string GetCurrentStoreType()
	{
		MenuMode currentMode = Instance != null ? Instance.mode : MenuMode.Default;
		return currentMode.ToString().ToLower();
	}

	//---------------------------------------------------------------------
	// Unity
	//---------------------------------------------------------------------
	void Awake()
	{
		Instance = this;

		StartQueued = false;
		CrateAnimStarted = false;
	}

	void Start()
	{
		hasTestDrive = !string.IsNullOrEmpty(PlayerData.Instance.TestDrive.Value);

		if (carMenu != null)
		{
			GameDataManager gameData = SingletonDataObject<GameDataManager>.Active;
			List<IUnlockable> items = new List<IUnlockable>();
			for (int i = 0; i < gameData.PlayerCars.NumberOfPrefabs; ++i)
			{
				items.Add(gameData.PlayerCars.GetObject(i).unlockable);
			}
			items.AddRange(gameData.PowerUps.GetObjects());
			carMenu.Items = items.ToArray();
			carMenu.SelectItemOrFirst(PlayerData.Instance.CarModel.Value);
		}

		if (AdQueued)
		{
			AdQueued = false;
			if (AdsManager.Instance != null)
			{
				AdsManager.Instance.LoadAndShowInterstitial(null);
			}
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			hasTestDrive = false;
			CrateAnimStarted = false;
		}
	}

	//---------------------------------------------------------------------
	// Public Methods
	//---------------------------------------------------------------------
	/// <summary>
	/// A null or empty model name gives the selected car's prefab; an unknown name gives the
	/// default car, or null when orDefault is false.
	/// </summary>
	public PlayerCar GetCarPrefab(string modelName, bool orDefault = true)
	{
		GameDataManager gameData = SingletonDataObject<GameDataManager>.Active;
		if (string.IsNullOrEmpty(modelName))
		{
			return gameData.SelectedCar.playerCarPrefab;
		}
		return orDefault ? gameData.PlayerCars.GetObjectOrDefault(modelName) : gameData.PlayerCars.FindObject(modelName);
	}

	/// <summary>
	/// Play button: the game scene replaces the menu once the transition has faded to black.
	/// </summary>
	public void Play()
	{
		if (StartQueued)
			return;

		TransitionManager.StartTransition(transition => {
			StartQueued = true;
			var launchGame = SingletonDataObject<GameDataManager>.Active.LaunchGame();
			if (transition != null)
			{
				launchGame.AfterFirstFrame().Subscribe(_ => transition.Continue());
			}
		});
	}

	/// <summary>
	/// Use button of the car menu: an owned car becomes the player's car, an owned power-up goes on
	/// the selected car. A locked item changes nothing.
	/// </summary>
	public void UseCarMenuItem()
	{
		IUnlockable item = carMenu.SelectedItem;
		UnlockableCarInfo car = item as UnlockableCarInfo;
		if (car != null)
		{
			if (Unlockable.IsUnlocked(car))
			{
				PlayerData.Instance.CarModel.Value = car.modelName;
			}
			return;
		}
		CarConfiguration config = new CarConfiguration();
		config.powerup = item.key;
		SingletonDataObject<GameDataManager>.Active.SelectedCar.ApplyConfiguration(ref config);
	}

	public void OnAchievementPressed()
	{
		if (achievementsPanel == null)
			return;

		if (ScreenManager.Active != null)
		{
			ScreenManager.Active.OpenPanel(achievementsPanel.name);
		}
		else
		{
			achievementsPanel.SetActive(true);
		}
	}

	/// <summary>
	/// Animation event of the crate that brings the test-drive car.
	/// </summary>
	public void OnCrateAnimStarted()
	{
		CrateAnimStarted = true;
	}
}
