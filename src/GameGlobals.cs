/*
 * Gathers fixed string settings shared across the game: keys and file names for local and cloud
 * saves, the local and backend currency identifiers, the store name, and the app ids, keys and
 * placement names passed to the ad, analytics, push notification and backend services.
 */
using UnityEngine;

public class GameGlobals
{
	/// <summary>
	/// These are static readonly fields rather than constants, so their values are read at run time
	/// and are not copied into calling code when it is compiled.
	/// </summary>
	public static readonly string iCloudSaveKey = "CloudSave";
	public static readonly string gpgCloudSaveFileName = "CloudSave";
	public static readonly string playerDataPrefsKey = "PlayerData";
	/// <summary>
	/// Local key for the coin balance, kept apart from the backend currency code further down.
	/// </summary>
	public static readonly string currencyKey = "coins";
	public static readonly string unityProjectId = "YOUR_UNITY_PROJECT_ID";
	public static readonly string reportingAppId="YOUR_REPORTING_APP_ID";

	public static readonly string itunesAppId = "YOUR_ITUNES_APP_ID";
	public static readonly string unityAdsRewardedVideoPlacementId = "rewardedVideo";
	public static readonly string gaDevGameKey = "YOUR_GA_DEV_GAME_KEY";
	public static readonly string gaDevSecretKey = "YOUR_GA_DEV_SECRET_KEY";

	public static readonly string oneAudienceAppKey = "";

	public static readonly string playFabTitleId="YOUR_PLAYFAB_TITLE_ID";
	/// <summary>
	/// Currency code that pairs with the local coins key when talking to the backend.
	/// </summary>
	public static readonly string playFabCoinsCurrencyId="CO";	

	/// <summary>
	/// Release builds and testing builds each have their own push app id.
	/// </summary>
	public static readonly string oneSignalReleaseAppId = "YOUR_ONESIGNAL_RELEASE_APP_ID";
	public static readonly string oneSignalTestingAppId = "YOUR_ONESIGNAL_TESTING_APP_ID";	
	public static readonly string gcmSenderId = "YOUR_GCM_SENDER_ID";

	public static readonly string storeId = "play";
	
	//Fyber
	public static readonly string fyberAppId = "YOUR_FYBER_APP_ID";
	public static readonly string fyberSecurityToken = "YOUR_FYBER_SECURITY_TOKEN";
	
	//UnityAds
	public static readonly string unityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";
	
	//Google Analytics
	public static readonly string gaGameKey = "YOUR_GA_GAME_KEY";
	public static readonly string gaSecretKey = "YOUR_GA_SECRET_KEY";
	
	//Admob
	public static readonly string admobInterstitialAdUnitId = "";
	
	//Flurry
	public static readonly string flurryAppKey = "YOUR_FLURRY_APP_KEY";

	//PlayFab
	public static readonly string playFabCatalogVersion = "mobile";
	
	//Woobi
	public static readonly string woobiAppId = "";
	public static readonly string woobiSecretKey = "";
	public static readonly string woobiVidgetAppId = "";
	public static readonly string woobiVidgetKey = "";	
}
