/*
 * Holds the player's persistent game data: coin and dynamite balances, statistics, best values and
 * a set of stored flags and strings. The base class fills its public fields by reflection in
 * OnEnable. It first calls CreateDataContainer so the balance, statistic and value fields can be
 * bound to a PlayerDataContainer, and it builds each ReactiveProperty through the factory
 * overrides at the bottom, which back it with PlayerVault. After local data is loaded,
 * CreateCloudSaveProvider hooks up cloud saves outside the editor. Incoming saves are merged into
 * the container and sent back, and Synchronize pushes local state out and replays car
 * achievements.
 */
using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// PlayerData
//-----------------------------------------------------------------------------
[CreateAssetMenu]
public class PlayerData : ReactivePropertyContainer<PlayerData>
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	public static PlayerData Instance
	{
		get
		{
			// Instance is read through the active GameDataManager, so one must have been made
			// active first; a null Active fails here when playerData is read.
			GameDataManager gameDataManager = GameDataManager.Active;
			PlayerData playerData = gameDataManager.playerData;
			
			return playerData;
		}
	}
	
	//---------------------------------------------------------------------
	// Members
	//---------------------------------------------------------------------
	[SerializeField]
	private long m_Coins = 500;
	/// <summary>
	/// Coins gets its starting default of 500 from m_Coins, matched by name without the m_ prefix
	/// when OnEnable builds the balance; Dynamite pairs with m_Dynamite the same way and starts at
	/// 3.
	/// </summary>
	public PlayerBalance Coins;

	public PlayerStatistic CoinsCollected;
	public PlayerStatistic CoinsPurchased;
	public PlayerStatistic CoinsEarned;
	
	/// <summary>
	/// Not serialized; OnEnable reads it as the default of BestCrashSecret, as PlayerValue
	/// defaults are read from double fields.
	/// </summary>
	private double m_BestCrashSecret = -1;
	[SerializeField]
	private long m_Dynamite = 3;
	public PlayerBalance Dynamite;
	
	/// <summary>
	/// BestCrash has no m_ field, so its default is 0; the attribute sets its sync strategy, where
	/// an unmarked PlayerValue would get Latest.
	/// </summary>
	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue BestCrash;
	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue BestCrashSecret;
	
	public PlayerStatistic GameTime;
	public PlayerStatistic GamesPlayed;
	public PlayerStatistic TotalCrashValue;

	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue Best;
	public PlayerStatistic Total;

	/// <summary>
	/// Plain ReactiveProperty fields are created through the Create*Property overrides below; those
	/// without a matching m_ field start from 0, false, an empty string or an empty array unless
	/// PlayerVault already holds a value.
	/// </summary>
	public ReactiveProperty<long> ConesCollected;
	public ReactiveProperty<long> numWoodTrucks;
	public ReactiveProperty<long> numCarsUnderwater;

	
	[SerializeField]
	private long m_rv_cra = 100;
	[SerializeField]
	private long m_rv_dra = 3;

	/// <summary>
	/// rv_cra and rv_dra take their defaults, 100 and 3, from m_rv_cra and m_rv_dra.
	/// </summary>
	public ReactiveProperty<long> rv_cra;
	public ReactiveProperty<long> rv_dra;

	public ReactiveProperty<bool> TestDriveAlert;

	public ReactiveProperty<bool> PayingUser;
	public ReactiveProperty<bool> rewardsEnabled;
	public ReactiveProperty<string> TestDrive;
	public ReactiveProperty<string> LastNotificationId;
	public ReactiveProperty<string> InstallId;
	public ReactiveProperty<string> OffersId;
	public ReactiveProperty<string> CarModel;
	public ReactiveProperty<string> Promote;
	public ReactiveProperty<string[]> Promoted;
	public ReactiveProperty<string[]> AchUnlocks;
	public ReactiveProperty<string[]> CoinPurchaseTokens;

	public ReactiveProperty<string[]> UnlockedCars;

	/// <summary>
	/// Created on the first read of CoinDoubler, not in OnEnable.
	/// </summary>
	private BehaviorSubject<bool> mCoinDoubler;

	//---------------------------------------------------------------------
	// Properties
	//---------------------------------------------------------------------
	public PlayerDataContainer container
	{
		get { return mDataContainer; }
	}

	public bool CoinDoubler
	{
		get
		{
			// The first read creates the subject with false and subscribes it to the unlock state
			// of the doubler item, so the value follows later unlocks; the subscription is
			// released when OnDisable clears mDisposables.
			if (mCoinDoubler == null)
			{
				mCoinDoubler = new BehaviorSubject<bool>(false);
				GetItemUnlocked("doubler").Subscribe(mCoinDoubler).AddTo(mDisposables);
			}

			// BehaviorSubject keeps the latest value, so this stays false until the unlock
			// observable has emitted.
			return mCoinDoubler.Value;
		}
	}

	//---------------------------------------------------------------------
	// Methods
	//---------------------------------------------------------------------
	public bool IsItemUnlocked(string itemId)
	{
		return mDataContainer.IsItemUnlocked(itemId);
	}

	public IObservable<bool> GetItemUnlocked(string itemId)
	{
		return mDataContainer.GetItemUnlocked(itemId);
	}

	public bool UnlockItemWithCoins(string itemId, long price)
	{
		// Passes the Coins balance so the container can charge the price against it while
		// unlocking.
		return mDataContainer.UnlockItem(itemId, Coins, price);
	}
	
	//---------------------------------------------------------------------
	// Overrides
	//---------------------------------------------------------------------
	protected override void CreateDataContainer()
	{
		string deviceId = string.Empty;
		if (Application.isPlaying)
		{
			deviceId = DeviceManager.DeviceId;
		}
		// Runs first in OnEnable, so the container exists before the balance, statistic and value
		// fields are bound to it; local data is kept under the PlayerPrefs key from GameGlobals.
		mDataContainer = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider(GameGlobals.playerDataPrefsKey));
		if (Application.isPlaying)
		{
			// Only while playing, every new data id is passed to analytics and crash reporting as
			// the user id; the subscription ends when OnDisable clears mDisposables.
			mDataContainer.dataIdAsObservable.Subscribe(dataId =>
			{
				UnityEngine.Analytics.Analytics.SetUserId(dataId);
				Fabric.Crashlytics.Crashlytics.SetUserIdentifier(dataId);
			}).AddTo(mDisposables);
		}
	}
	
	protected override void CreateCloudSaveProvider()
	{
		ICloudSaveProvider cloudSaveProvider = null;

		// Cloud saving is off in the editor, leaving mCloudSaveProvider null, which Synchronize
		// checks before any cloud call.
		if (!Application.isEditor)
		{
			cloudSaveProvider = new GoogleCloudSaveProvider(GameGlobals.gpgCloudSaveFileName);
		}

		if (cloudSaveProvider != null)
		{
			mCloudSaveProvider = cloudSaveProvider;
			// Each cloud save the provider publishes is handled by OnCloudSaveChanged.
			cloudSaveProvider.cloudSave.Subscribe(OnCloudSaveChanged).AddTo(mDisposables);
		}
	}
	
	protected override void OnCloudSaveChanged(CloudSave save)
	{
		// Empty saves are ignored so they cannot overwrite loaded data.
		if (save.isEmpty) return;

		// Loading before saving locally means the local save, and the copy sent back to the cloud,
		// carries the data just read in.
		mDataContainer.LoadFromBinary(save.data);
		CloudSave localSave = mDataContainer.SaveToLocalStorage();
		if (!localSave.isEmpty)
		{
			mCloudSaveProvider.Save(localSave);
		}
	}
	
	//---------------------------------------------------------------------
	// Public Methods
	//---------------------------------------------------------------------
	public void Synchronize()
	{
		// Local data is synced first so the save pushed to the cloud below reflects current state;
		// PlayerPrefs and PlayerVault are then both flushed.
		CloudSave localSave = mDataContainer.SyncWithLocalStorage();
		PlayerPrefs.Save();
		PlayerVault.Save(false);

		if (mCloudSaveProvider != null)
		{
			if (!localSave.isEmpty)
			{
				mCloudSaveProvider.Save(localSave);
			}
			// The provider is asked to synchronize even when the local save was empty.
			mCloudSaveProvider.Synchronize();
		}

		if (GameDataManager.Active != null)
		{
			// With an authenticated social session, every car whose unlockable item is unlocked
			// has its achievement unlocked again, using the item id as the achievement id.
			if (SocialManager.Instance.authenticated)
			{
				PlayerCarPrefabCollection collection = GameDataManager.Active.PlayerCars;
				for (int i = 0, numPrefabs = collection.NumberOfPrefabs; i < numPrefabs; ++i)
				{
					PlayerCar car = collection.GetObject(i);
					if (IsItemUnlocked(car.unlockable.itemId))
					{
						SocialManager.Instance.UnlockAchievement(car.unlockable.itemId);
					}
				}
			}
		}
	}

	//---------------------------------------------------------------------
	// Overrides
	//---------------------------------------------------------------------
	public override ReactiveProperty<long> CreateLongProperty(string key, long defaultValue)
	{
		// Each factory reads the stored value from PlayerVault, using the default only when
		// nothing is stored, and subscribes the new property so later changes are stored under the
		// same key. No int factory is overridden here, so an int property on PlayerData throws
		// NotSupportedException from the base.
		long initialValue = PlayerVault.GetLong(key, defaultValue);
		var newProp = new ReactiveProperty<long>(initialValue);

		PlayerVault.SubscribeToProperty(newProp, key);

		return newProp;
	}
	
	public override ReactiveProperty<bool> CreateBoolProperty(string key, bool defaultValue)
	{
		bool initialValue = PlayerVault.GetBool(key, defaultValue);
		var newProp = new ReactiveProperty<bool>(initialValue);
		
		PlayerVault.SubscribeToProperty(newProp, key);
		
		return newProp;
	}
	
	public override ReactiveProperty<string> CreateStringProperty(string key, string defaultValue)
	{
		string initialValue = PlayerVault.GetString(key, defaultValue);
		var newProp = new ReactiveProperty<string>(initialValue);
		
		PlayerVault.SubscribeToProperty(newProp, key);
		
		return newProp;
	}
	
	public override ReactiveProperty<string[]> CreateStringArrayProperty(string key, string[] defaultValue)
	{
		string[] initialValue = PlayerVault.GetSet(key, defaultValue);
		var newProp = new ReactiveProperty<string[]>(initialValue);
		
		PlayerVault.SubscribeToProperty(newProp, key);
		
		return newProp;
	}
}
