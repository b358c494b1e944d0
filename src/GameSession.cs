using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames.BasicApi.SavedGame;
using UniRx;


// ------------------------------------------------------------------------

public class GameSession : MonoBehaviour
{
	public static readonly string OSNAME = "android";

	public static readonly float ksCloudLoadingTimeout = 10.0f;		// seconds

	//
	// Analytics App Keys -
	//
	private static readonly string FLURRY_API = GameGlobals.flurryAppKey;
	public static readonly string gaGameKey = "YOUR_GA_GAME_KEY";
	public static readonly string gaSecretKey = "YOUR_GA_SECRET_KEY";
	public static readonly string oneSignalAppId = GameGlobals.oneSignalReleaseAppId;

	//
	// Push Notifications
	// 
	public static readonly string oneSignalRemoteNotificationPrefix = "os:";
	public static readonly string gcmRemoteNotificationPrefix = "gcm:";

	//
	// Auth 
	//

	// this hash is constant on iOS 7, and is the signature of a
	// failed MAC address request. On a device that fails to obtain
	// MAC address, this value signifies that.
	public static readonly string dummyMacHash = "0f607264fc6318a92b9e13c65db7cd3c";

	public static readonly long msStartCoinsAmount = 500L;
	public static readonly long msStartDynamiteAmount = 3L;

	static bool msInitializationCompleted = false;
	static Subject<string> msPlayFabSession = new Subject<string>();
	static string msPersistentId          = null;
	static string msHardwareId            = null;
	static string msRemoteNotificationToken = null;

	static string msSaveUrl               = null;
	static string msSaveKey               = null;
	static List<string> msSaveParams = new List<string>();

	static bool msHasReportedSession = false;
	static bool msHasReportedToken = false;
	static bool msReportingSession = false;

	static bool msOneSignalInitialized = false;	

	static ISavedGameMetadata msSavedGameMetadata = null;

	public static ISavedGameMetadata SavedGameMetadata
	{
		get { return msSavedGameMetadata; }
	}

	static MD5Managed md5 = new MD5Managed();

	//
	// Legacy Device Management
	//
	static int msIsLegacyDevice = -1;		// 0 - false, 1 - true

	static string msVersionName;

	//
	// First Launch Support
	//
	static int msFirstLaunch      = -1;		// 0 - false, 1 - true
	static int msDidVersionChange = -1;		// 0 - false, 1 - true
	static string msUpgradedFromVersion = null;

	//
	// Upgrade Support
	//
	static string msOldPlayerVaultVersion = null;	// version stored in the PlayerVault

	static GameSession msInstance = null;

	public static GameSession Instance
	{
		get { return msInstance; }
	}

	public static bool InitializationCompleted
	{
		get { return msInitializationCompleted ; }
	}

	public static string InstallId
	{
		get { return msInstallId ; }
	}

	public static string OffersId
	{
		get { return msOffersId ; }
	}

	public static bool FirstLaunch
	{
		get { return GameSession.IsFirstLaunch() ; }
	}

	public static bool FirstLaunchOrUpgrade
	{
		get { return GameSession.DidVersionChange() || GameSession.IsFirstLaunch() ; }
	}

	// distinguished upgrade from new install alone...
	public static bool DidUpgrade
	{
		get { return GameSession.DidVersionChange() ; }
	}

	public static string UpgradedFromVersion
	{
		// DidVersionChange is called first so that msUpgradedFromVersion is filled in.
		get { GameSession.DidVersionChange(); return msUpgradedFromVersion ; }
	}

	public static string Version
	{
		get { return msVersionName; }
	}

	public static string FirstVersion
	{
		get { return msFirstVersion; }
	}

	static string msFirstVersion = null;

	private static string msInstallId = null;
	private static string msOffersId = null;
	private static string msSocialUserId = null;
	private static string msGoogleAuthCode = null;

	private static bool _IsLegacyDevice()
	{
		// On iOS we detect single core CPU devices
		// On iPhone 4 & lower and iPad 1

		// On Android we detect single core devices
		// as there are no other non-single core Android touch devices
		// on 1GB ram that are * NOT * Android One
		if( SystemInfo.processorCount == 1 )
		{
			Debug.Log("Single core CPU detected, marking as legacy device.");
			return true;
		}

		return false;
	}

	public static bool IsLegacyDevice()
	{
		if( msIsLegacyDevice == -1 )
			msIsLegacyDevice = GameSession._IsLegacyDevice() ? 1 : 0;

		return msIsLegacyDevice != 0;
	}

	public static bool IsIOSLegacyDevice()
	{
		return false;
	}

	public static bool IsFirstLaunch()
	{
		// only check this once, cache the result
		if( msFirstLaunch == -1 )
		{
			// A missing key counts as a first launch. The key is cleared at once, but the cached
			// value keeps returning true for the rest of this session.
			if( PlayerPrefs.GetInt("FirstLaunch", 1) == 1 )
			{
				msFirstLaunch = 1;
				PlayerPrefs.SetInt("FirstLaunch", 0);
			}
			else
			{
				msFirstLaunch = 0;
			}
		}

		return msFirstLaunch != 0;
	}

	public static bool DidVersionChange()
	{
		// only check this once, cache the result
		if( msDidVersionChange == -1 )
		{
			// Current version is written straight away, so the comparison is made once per
			// process.
			string oldVersion = PlayerPrefs.GetString("Version", null);
			msUpgradedFromVersion = oldVersion;

			// An empty stored version counts as none, so a fresh install also reports a version
			// change.
			if (msUpgradedFromVersion == string.Empty)
				msUpgradedFromVersion = null;

			string currentVersion = BundleVersionBindings.BundleVersion;
			PlayerPrefs.SetString("Version", currentVersion);


			msDidVersionChange = (currentVersion != msUpgradedFromVersion) ? 1 : 0;
		}

		return msDidVersionChange != 0;
	}


	// sanitize and load all data from the PlayerVault
	// as this should now be called after jail break check, the version number should
	// not change within a session.
	static void LoadPlayerVaultData()
	{
		// retrieve the app version
		msVersionName = BundleVersionBindings.BundleVersion;

		// Checking PlayerVault.Save(false) is not necessary
		// after 1.1, before that version, string values were
		// not being synced properly if only a string value changed
		// without any other value having changed.
		bool savePlayerVault = false;


		// mInstallId
		// do we have a previous id?
		string currentInstallId = PlayerVault.GetString("InstallId");

		// @@NOTE: note that the "install-id" is a MD5 hash of the mac address for iOS
		//         the hash is a constant and so is as good as a failed device id
		// if this is the first time, or we have a dummy "install-id" generate a new id
		if( currentInstallId == null || currentInstallId == GameSession.dummyMacHash || msInstallId != null )
		{
			string newId;
			if (msInstallId == null)
			{
				var guid = System.Guid.NewGuid();
				// MD5 of a fresh GUID string, giving 32 lowercase hex characters.
				newId = GameSession.GetMD5Hash(guid.ToString());
			}
			else
			{
				newId = msInstallId;
			}

			PlayerVault.SetString("InstallId", newId);
			savePlayerVault = true;

			currentInstallId = newId;
		}

		msInstallId = currentInstallId;

		msPersistentId = GameSession.GetMD5Hash(SystemInfo.deviceUniqueIdentifier);

		// offers id
		string currentOffersId = PlayerVault.GetString("OffersId");
		// Same rule as InstallId: an in-memory value wins, otherwise the id is generated once and
		// stored.
		if( currentOffersId == null || msOffersId != null )
		{
			if (msOffersId == null)
				currentOffersId = GameSession.GetMD5Hash(System.Guid.NewGuid().ToString());
			else
				currentOffersId = msOffersId;

			PlayerVault.SetString("OffersId", currentOffersId);
			savePlayerVault = true;
		}

		msOffersId = currentOffersId;

		//
		// Version
		// 
		// get the old app version
		msOldPlayerVaultVersion = PlayerVault.GetString("Version");

		// save the new app version
		PlayerVault.SetString("Version", msVersionName);

		// how many versions have we been through?
		msFirstVersion = PlayerVault.GetString ("FirstVersion");

		// the very first version may be found through the
		// PlayerPrefs 
		if (string.IsNullOrEmpty (msFirstVersion)) {

			// default to the current version just incase
			string overwrittenVersion = msVersionName;

			// if we already overwrote the version once, use that value instead
			if (!string.IsNullOrEmpty (msUpgradedFromVersion))
				overwrittenVersion = msUpgradedFromVersion;

			// if we have never overwritten a version, set the FirstVersion
			msFirstVersion = overwrittenVersion;

			// set the first version for later reference
			PlayerVault.SetString ("FirstVersion", msFirstVersion);

			savePlayerVault = true;
		}

		// The Version write alone does not trigger a save. Only new ids or FirstVersion do.
		if( savePlayerVault )
		{
			PlayerVault.Save(false);
		}
	}

	public static void ReloadPlayerData()
	{
		// Does nothing until Awake has registered an instance.
		if(msInstance != null)
			LoadPlayerVaultData();
	}

	private void Awake()
	{
		// Only the first instance survives, and it persists across scene loads.
		if(msInstance != null)
		{
			Debug.LogError("WARNING: GameSession object recreated");
			// This is a global object, all calls to this are static
			// No dependency on the object itself, so if an earlier
			// instance exists, delete this one.
			GameObject.Destroy(this.gameObject);
			return;
		}

		msInstance = this;

		DontDestroyOnLoad(this);
	}


	private void OnEnable()
	{
	}


	private void OnDisable()
	{
	}

	public void OnNativeExceptionReceivedFromSDK(string message)
	{
		Debug.Log("[GameSession] Native exception from Fyber SDK: " + message);
	}

	private IEnumerator Start()
	{
		string iid = null;

		// first launch
		GameSession.IsFirstLaunch();

		// upgrade
		GameSession.DidVersionChange();

		// Crashlytics
		Fabric.Crashlytics.Crashlytics.SetKeyValue("hasExited", "0");
		Fabric.Crashlytics.Crashlytics.SetKeyValue("finishedLoading", "0");

		// Social Manager
		SocialManager.Activate();
		SocialManager.Instance.Authenticate(GameSession.IsFirstLaunch() == false);

		// PlayerVault data
		LoadPlayerVaultData();

		RewardConstants.LoadConstants();

		// mainly for the game state files
		if (!string.IsNullOrEmpty(msInstallId))
			GameVars.Init(msInstallId);
		RewardConstants.LoadFromGameVars();

		AnalyticsProvider.CustomEvent("game.launch");
		
		// OneSignal initialize
		OneSignal.StartInit(GameSession.oneSignalAppId).
			InFocusDisplaying(OneSignal.OSInFocusDisplayOption.None).
			HandleNotificationReceived(HandleNotification).
			EndInit();

		msOneSignalInitialized = true;

		// The callback is asynchronous. The token stays null until OneSignal reports the ids.
		OneSignal.IdsAvailable((playerID, pushToken) => 
		{
			msRemoteNotificationToken = GameSession.oneSignalRemoteNotificationPrefix + playerID;
		});

		// register Unity Ads if supported
		if (UnityEngine.Advertisements.Advertisement.isSupported)
		{
			if (!UnityEngine.Advertisements.Advertisement.isInitialized)
			{
				// disable test mode for release
				bool testMode = false;

				UnityEngine.Advertisements.Advertisement.Initialize(GameGlobals.unityAdsGameId, testMode);
			}
		}

		GameScene.InitializeRewardedVideos();

		// InitializationCompleted becomes true one frame after the setup calls.
		yield return null;

		msInitializationCompleted = true;
	}

	public static void ResumeSession()
	{
	}

	static void HandleNotification(OSNotification result)
	{
		// A notification that arrives while the app is in the background denies the next ad.
		if ( ! result.isAppInFocus)
		{
			AdsManager.DenyNextAd();
		}

		GameScene.HandleNotification(result.payload.additionalData, result.isAppInFocus);
	}

	public static string GetMD5Hash(byte[] textToHash)
	{
		byte[] hashBytes = md5.ComputeHash(textToHash);

		StringBuilder builder = new StringBuilder();
		// Each byte becomes two lowercase hex characters, so 16 bytes give 32 characters.
		for (int i = 0; i < hashBytes.Length; i++)
			builder.Append(hashBytes[i].ToString("x2"));

		return builder.ToString();
	}

	public static string GetMD5Hash(string TextToHash)
	{
		return GetMD5Hash(System.Text.Encoding.UTF8.GetBytes(TextToHash));
	}

	private void OnApplicationPause(bool pause)
	{
		if (Application.isEditor)
			return;

		// Player data is synchronized on resume, never when pausing.
		if(pause == false)
		{
			PlayerData.Instance.Synchronize();
		}
	}

	private void OnApplicationQuit()
	{
		
	}
}
