/*
 * Holds the rewarded-video offer settings in static fields and decides when an offer may be made.
 * LoadConstants restores saved settings from PlayerPrefs and PlayerData. LoadFromGameVars applies
 * a complete "rv" table from GameVars and then persists it through SaveConstants. Either one sets
 * rewardsEnabled, and while it is false every offer check returns false. MayShowOffer compares the
 * current Unix time with three timestamps in PlayerPrefs, and the offer, impression and denial
 * methods update those timestamps; the post-game, pre-game and menu checks add random draws to
 * that cool-off.
 */
using System;
using UnityEngine;
using System.Collections;

public class RewardConstants : MonoBehaviour {
	/// <summary>
	/// Stays false until LoadConstants finds rewards enabled in PlayerData or LoadFromGameVars
	/// applies a complete table; SaveConstants writes nothing while it is false.
	/// </summary>
	public static bool rewardsEnabled = false;
	
	/// <summary>
	/// Cool-off periods in seconds. 3 * 60 gives 180 s, which must pass after the last offer,
	/// impression or denial before MayShowOffer allows another offer.
	/// </summary>
	public static double minTimeBetweenVideoRewardsOffer = 3 * 60.0f;
	public static double minTimeBetweenVideoRewardsImpression = 3 * 60.0f;
	public static double minTimeBetweenVideoRewardsDenial = 3 * 60.0f;
	
	public static int minRunsBetweenTestDrive = 2;
	public static double averageRunsBetweenTestDrive = 5;
	public static double minRunResetTime = 24 * 60.0 * 60.0;
	
	public static double coinRewardProbability = 0.9;
	public static double dynamiteRewardProbability = 0.9;
	public static double menuRewardProbability = 0.9;
	
	// Post game rewards
	public static int maxCoinsForCoinReward = 50;
	/// <summary>
	/// When saved or loaded, both reward amounts go through PlayerData, not PlayerPrefs.
	/// </summary>
	public static int coinRewardAmount = 500;
	public static int dynamiteRewardAmount = 3;

	// Further settings
	public static bool tvFirst = true;
	public static int disableInterstitials = 1;
	public static int disableLaunchInterstitials = 1;
	
	// Networks
	public static string network = "unityads";
	public static string offers = "none";
	public static string admobId = GameGlobals.admobInterstitialAdUnitId;

	/// <summary>
	/// Each PlayerPrefs read falls back to the field's current value, so a key that was never saved
	/// keeps the default above.
	/// </summary>
	public static void LoadConstants() {
		if (!PlayerData.Instance.rewardsEnabled.Value) { return; }
		
		rewardsEnabled = true;
		
		network = PlayerPrefs.GetString("rv_network", network);
		offers = PlayerPrefs.GetString("rv_offers", offers);
		admobId = PlayerPrefs.GetString("rv_admobId", admobId);
		minTimeBetweenVideoRewardsOffer = PlayerPrefs.GetFloat("rv_mtbvro", (float)minTimeBetweenVideoRewardsOffer);
		minTimeBetweenVideoRewardsImpression = PlayerPrefs.GetFloat("rv_mtbvri", (float)minTimeBetweenVideoRewardsImpression);
		minTimeBetweenVideoRewardsDenial = PlayerPrefs.GetFloat("rv_mtbvrd", (float)minTimeBetweenVideoRewardsDenial);
		minRunsBetweenTestDrive =  PlayerPrefs.GetInt("rv_mrbtd", minRunsBetweenTestDrive);
		averageRunsBetweenTestDrive = PlayerPrefs.GetFloat("rv_arbtd", (float)averageRunsBetweenTestDrive);
		minRunResetTime = PlayerPrefs.GetFloat("rv_mrrt", (float)minRunResetTime);
		maxCoinsForCoinReward = PlayerPrefs.GetInt("rv_mcfcr", maxCoinsForCoinReward);
		coinRewardAmount = (int)PlayerData.Instance.rv_cra.Value;
		dynamiteRewardAmount = (int)PlayerData.Instance.rv_dra.Value;
		coinRewardProbability = PlayerPrefs.GetFloat("rv_crp", (float)coinRewardProbability);
		dynamiteRewardProbability = PlayerPrefs.GetFloat("rv_drp", (float)dynamiteRewardProbability);
		menuRewardProbability = PlayerPrefs.GetFloat("rv_mrp", (float)menuRewardProbability);
					
		disableInterstitials = PlayerPrefs.GetInt("rv_di", disableInterstitials);
		disableLaunchInterstitials = PlayerPrefs.GetInt("rv_dli", disableLaunchInterstitials);
	}

	/// <summary>
	/// Uses the same keys as LoadConstants. It also marks rewards enabled in PlayerData, which is
	/// what lets LoadConstants restore these values on a later start.
	/// </summary>
	public static void SaveConstants() {
		if (!rewardsEnabled) { return; }
		
		PlayerPrefs.SetString("rv_network", network);
		PlayerPrefs.SetString("rv_offers", offers);
		PlayerPrefs.SetString("rv_admobId", admobId);
		PlayerPrefs.SetFloat("rv_mtbvro", (float)minTimeBetweenVideoRewardsOffer);
		PlayerPrefs.SetFloat("rv_mtbvri", (float)minTimeBetweenVideoRewardsImpression);
		PlayerPrefs.SetFloat("rv_mtbvrd", (float)minTimeBetweenVideoRewardsDenial);
		PlayerPrefs.SetInt("rv_mrbtd", minRunsBetweenTestDrive);
		PlayerPrefs.SetFloat("rv_arbtd", (float)averageRunsBetweenTestDrive);
		PlayerPrefs.SetFloat("rv_mrrt", (float)minRunResetTime);
		PlayerPrefs.SetInt("rv_mcfcr", maxCoinsForCoinReward);
		PlayerPrefs.SetFloat("rv_crp", (float)coinRewardProbability);
		PlayerPrefs.SetFloat("rv_drp", (float)dynamiteRewardProbability);
		PlayerPrefs.SetFloat("rv_mrp", (float)menuRewardProbability); 
		PlayerPrefs.SetInt("rv_di", disableInterstitials);
		PlayerPrefs.SetInt("rv_dli", disableLaunchInterstitials);
		PlayerData.Instance.rv_cra.Value = coinRewardAmount;
		PlayerData.Instance.rv_dra.Value = dynamiteRewardAmount;
		PlayerData.Instance.rewardsEnabled.Value = true;
	}
	
	public static void LoadFromGameVars() {
		Hashtable settings = GameVars.GetObject("rv") as Hashtable;
		if (settings == null) { return; }
		// All fourteen numeric keys must be present or nothing is applied. Network, offers and
		// admobId are not required, and each keeps its current value when absent.
		if (!settings.HasAllKeys(
				"mtbvro",
	        "mtbvri",
	        "mtbvrd",
	        "mrbtd",
	        "arbtd",
	        "mrrt",
	        "mcfcr",
	        "cra",
	        "dra",
	        "crp",
	        "drp",
	        "mrp",
	        "di",
	        "dli")) {
			return;
		}
		
		network		= settings.GetString("network", network);
		offers		= settings.GetString("offers", offers);
		admobId		= settings.GetString("admobId", admobId);
		
		minTimeBetweenVideoRewardsOffer 				= settings.GetFloat("mtbvro", (float)minTimeBetweenVideoRewardsOffer);
		minTimeBetweenVideoRewardsImpression 		= settings.GetFloat("mtbvri", (float)minTimeBetweenVideoRewardsImpression);
		minTimeBetweenVideoRewardsDenial 				= settings.GetFloat("mtbvrd", (float)minTimeBetweenVideoRewardsDenial);
		
		minRunsBetweenTestDrive 			= settings.GetInt("mrbtd", minRunsBetweenTestDrive);
		averageRunsBetweenTestDrive 		= settings.GetFloat("arbtd", (float)averageRunsBetweenTestDrive);
		minRunResetTime 								= settings.GetFloat("mrrt", (float)minRunResetTime);
		
		maxCoinsForCoinReward 					= settings.GetInt("mcfcr", maxCoinsForCoinReward);
		coinRewardProbability 					= settings.GetFloat("crp", (float)coinRewardProbability);
		dynamiteRewardProbability 			= settings.GetFloat("drp", (float)dynamiteRewardProbability);
		menuRewardProbability 					= settings.GetFloat("mrp", (float)menuRewardProbability);
		
		coinRewardAmount 						= settings.GetInt("cra", coinRewardAmount);
		dynamiteRewardAmount 				= settings.GetInt("dra", dynamiteRewardAmount);
		
		disableInterstitials 				= settings.GetInt("di", disableInterstitials);
		disableLaunchInterstitials 	= settings.GetInt("dli", disableLaunchInterstitials);
		
		// Set before SaveConstants, which returns without writing while rewardsEnabled is false.
		rewardsEnabled = true;
		
		SaveConstants();
	}
	
	public static double SecondsSinceEpoch
	{
		get
		{
			// Subtracting the epoch from UtcNow gives Unix time in seconds, including a fractional
			// part.
			return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}
	}
	
	// Cool off functions
	
	public static double GetPlayerPrefsSeconds(string key, double defaultVal) {
		// Timestamps are kept as text holding whole seconds. A missing key, or text that does not
		// parse as a long, returns defaultVal.
		string sVal = PlayerPrefs.GetString(key, null);
		long val = (long)defaultVal;
		if (sVal == null || !long.TryParse(sVal, out val)) { return defaultVal; }
		return (double)val;
	}

	public static void SetPlayerPrefsSeconds(string key, double val) {
		PlayerPrefs.SetString(key, ((long)val).ToString());
		PlayerPrefs.Save();
	}
  
	static bool CheckCoolOff(string key, double now, double minTime) {
		// A key that was never set reads as 0, so now - 0 is far beyond any cool-off and the check
		// passes.
		double lastSeen = GetPlayerPrefsSeconds(key, 0);
		
		// A stored time in the future, such as after the device clock is set back, is replaced by
		// now. This call still compares against the old value and returns false; later calls count
		// from now.
		if (lastSeen > now) {
			SetPlayerPrefsSeconds(key, now);
		}
		
		// Example with minTime 180: last seen 1000 and now 1100 gives 100, so the check fails; at
		// now 1180 the difference is 180 and it passes.
		bool coolOff = (now - lastSeen) >= minTime;
		
		return coolOff;
	}
	
	public static bool MayShowOffer() {
		double now = SecondsSinceEpoch;
		bool coolOffOk = CheckCoolOff("lastVideoRewardTicks", now, minTimeBetweenVideoRewardsOffer);
		bool coolImpOk = CheckCoolOff("lastVideoImpressionTicks", now, minTimeBetweenVideoRewardsImpression);
		bool coolDenOk = CheckCoolOff("lastVideoDenialTicks", now, minTimeBetweenVideoRewardsDenial);
		
		return coolOffOk && coolImpOk && coolDenOk;
	}
	
	static void RewardVideoOfferShown() {
		SetPlayerPrefsSeconds("lastVideoRewardTicks", SecondsSinceEpoch);
	}
	
	public static void RewardVideoImpressionShown() {
		SetPlayerPrefsSeconds("lastVideoImpressionTicks", SecondsSinceEpoch);
	}
	
	public static void RewardVideoDenied() {
		SetPlayerPrefsSeconds("lastVideoDenialTicks", SecondsSinceEpoch);
	}
			
	// Post game reward functions
	
	public enum RewardType { None, Coins, Dynamite }

	/// <summary>
	/// Returns true only when rewards are enabled, the cool-off has passed, a draw picks a reward
	/// and that reward's amount is non-zero. The offer is not recorded here; the caller does that
	/// through PostGameRewardOfferShown.
	/// </summary>
	public static bool CheckForPostGameRewardOffer(int coinsCollected, out RewardType rewardType, out int rewardAmount) {
		rewardType = RewardType.None;
		rewardAmount = 0;
		
		if (!rewardsEnabled) { return false; }
		if (MayShowOffer()) {
			// Coins go to a run that collected at most maxCoinsForCoinReward; else, or when the coin
			// draw fails, dynamite may be offered.
			if (coinsCollected <= maxCoinsForCoinReward && UnityEngine.Random.value <= coinRewardProbability) {
				rewardType = RewardType.Coins;
				rewardAmount = coinRewardAmount;
			} else if (UnityEngine.Random.value <= dynamiteRewardProbability) {
				// This is a second, independent draw. With both probabilities at 0.9, an eligible
				// run gets coins 90% of the time and dynamite 0.1 * 0.9 = 9%.
				rewardType = RewardType.Dynamite;
				rewardAmount = dynamiteRewardAmount;
			}
		}
		
		if (rewardType == RewardType.None || rewardAmount == 0) { return false; }
		
		return true;
	}
	
	public static void PostGameRewardOfferShown() {
		RewardVideoOfferShown();
	}
	
	// Pre game reward functions
	
	public static bool CheckForPreGameRewardOffer() {
		if (!rewardsEnabled) { return false; }
		// No offer is made while a test-drive car is already set or CanTestDriveCar returns false.
		if (PlayerData.Instance.TestDrive.Value != string.Empty) { return false; }
		if (!PlayerCar.CanTestDriveCar()) { return false; }
		
		bool showOffer = false;
		
		double now 						= SecondsSinceEpoch;
		double lastRunTicks 	= GetPlayerPrefsSeconds("lastTestDriveRunTicks", 0);
		// Every call counts as a new run: the stored count plus one. The count restarts at 1 when
		// the last run is at least minRunResetTime old (86400 s by default). That includes the
		// very first call, because the missing timestamp reads as 0.
		int curRun 						= PlayerPrefs.GetInt("testDriveRuns", 0) + 1;
		
		if ((now - lastRunTicks) >= minRunResetTime) {
			curRun = 1;
		}
		
		// Example with the defaults: a stored count of 2 gives curRun 3, which exceeds 2, so the
		// offer shows with chance 1 / 5. Showing it zeroes the count, and an average of zero or
		// below shows it on every eligible run.
		if (MayShowOffer() && curRun > minRunsBetweenTestDrive) {
			if (averageRunsBetweenTestDrive <= 0 || UnityEngine.Random.value < 1.0 / averageRunsBetweenTestDrive) {
				showOffer = true;
				curRun = 0;
			}
		}
		
		// The count and timestamp are saved on every call, whether or not the offer shows.
		PlayerPrefs.SetInt("testDriveRuns", curRun);
		SetPlayerPrefsSeconds("lastTestDriveRunTicks", now);
		
		return showOffer;
	}
	
	public static void PreGameRewardOfferShown() {
		PlayerPrefs.SetInt("testDriveRuns", 0);
		RewardVideoOfferShown();
	}
	
	// Menu reward functions
	
	public static bool CheckForMenuRewardOffer() {
		if (!rewardsEnabled) { return false; }
		if (PlayerData.Instance.TestDrive.Value != string.Empty) { return false; }
		if (!PlayerCar.CanTestDriveCar()) { return false; }
		
		bool showOffer = false;
		
		if (MayShowOffer() && UnityEngine.Random.value <= menuRewardProbability) {
			showOffer = true;
		}

		return showOffer;
	}
	
	public static void MenuRewardOfferShown() {
		RewardVideoOfferShown();
	}
	
	public static void ResetTestDriveRunCounter() {
		PlayerPrefs.SetInt("testDriveRuns", 0);
		PlayerPrefs.Save();
	}
	
	public static string AdmobId { get { return admobId; } }
	
	/// <summary>
	/// Any non-zero setting reads as disabled; only 0 leaves interstitials on.
	/// </summary>
	public static bool InterstitialsDisabled { get { return !(disableInterstitials == 0); } }
	public static bool LaunchInterstitialsDisabled { get { return !(disableLaunchInterstitials == 0); } }
	public static string ActiveNetwork { get { return network; } }
	public static string ActiveOffers { get { return offers; } }
}
