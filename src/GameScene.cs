using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UniRx;

/// <summary>
/// Static front of the game's services: back-key and input flags, interstitials (AdsManager),
/// rewarded videos (Unity Ads), in-app purchases (StoreManager), analytics, push notifications,
/// the review prompt and the car achievements.
/// </summary>
public static class GameScene
{
	public enum PurchaseResult
	{
		Success,
		Cancelled,
		ValidationFailed,
		Error
	}

	public class ProductInfo
	{
		public string price;
	}

	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	public static readonly string ksRewardedVideoPlacement = "rewardedVideo";
	public static readonly string ksReviewAskedKey = "review.asked";

	static int msBackKeyHandledFrame = -1;
	static bool msRewardedVideosInitialized = false;
	static bool msShowingRewardedVideo = false;
	static bool msPurchaseInProgress = false;

	static Dictionary<string, ProductInfo> msInAppProductInfo = new Dictionary<string, ProductInfo>();
	static bool msProductInfoRequested = false;

	//---------------------------------------------------------------------
	// Properties
	//---------------------------------------------------------------------
	/// <summary>
	/// True only in the frame it was set, so one back-key press is handled once and the next frame
	/// starts clear.
	/// </summary>
	public static bool BackKeyHandled
	{
		get { return msBackKeyHandledFrame == Time.frameCount; }
		set { msBackKeyHandledFrame = value ? Time.frameCount : -1; }
	}

	/// <summary>
	/// True while a rewarded video or a store purchase covers the game.
	/// </summary>
	public static bool InputBlocked
	{
		get { return msShowingRewardedVideo || msPurchaseInProgress; }
	}

	public static bool MayShowInterstitial
	{
		get { return AdsManager.MayShowInterstitial; }
		set { AdsManager.MayShowInterstitial = value; }
	}

	/// <summary>
	/// Set when a video is offered before a game (the test-drive offer) and cleared for the offer
	/// after a game.
	/// </summary>
	public static bool TVBeforeStart { get; set; }

	/// <summary>
	/// Localized prices by product id, filled from the store's product metadata as it arrives.
	/// </summary>
	public static Dictionary<string, ProductInfo> inAppProductInfo
	{
		get
		{
			RequestProductInfo();
			return msInAppProductInfo;
		}
	}

	//---------------------------------------------------------------------
	// Ads
	//---------------------------------------------------------------------
	public static void CacheInterstitial()
	{
		if (AdsManager.Instance != null)
		{
			AdsManager.Instance.CacheInterstitial(null);
		}
	}

	public static void InitializeRewardedVideos()
	{
		if (Advertisement.isSupported && !Advertisement.isInitialized)
		{
			Advertisement.Initialize(GameGlobals.unityAdsGameId, false);
		}
		msRewardedVideosInitialized = true;
	}

	/// <summary>
	/// All reward types ("car", "coins", "dynamite") play the same rewarded placement.
	/// </summary>
	public static bool IsRewardedVideoAvailable(string type)
	{
		return msRewardedVideosInitialized && Advertisement.IsReady(ksRewardedVideoPlacement);
	}

	/// <summary>
	/// Plays a rewarded video; success means it was watched to the end. Without a callback the
	/// result goes to the test-drive offer panel.
	/// </summary>
	public static void ShowRewardedVideo(Action<bool> onDone)
	{
		if (!IsRewardedVideoAvailable(null))
		{
			ReportRewardedVideo(onDone, false);
			return;
		}

		msShowingRewardedVideo = true;

		ShowOptions options = new ShowOptions();
		options.resultCallback = result =>
		{
			msShowingRewardedVideo = false;
			ReportRewardedVideo(onDone, result == ShowResult.Finished);
		};
		Advertisement.Show(ksRewardedVideoPlacement, options);
	}

	static void ReportRewardedVideo(Action<bool> onDone, bool success)
	{
		if (onDone != null)
		{
			onDone(success);
			return;
		}

		TVPanelDriveCar panel = TVPanelDriveCar.instance;
		if (panel == null)
		{
			return;
		}

		if (success)
		{
			panel.Success();
		}
		else
		{
			panel.NegativeResult();
		}
	}

	//---------------------------------------------------------------------
	// Store
	//---------------------------------------------------------------------
	static void RequestProductInfo()
	{
		if (msProductInfoRequested)
		{
			return;
		}

		GameDataManager gameData = GameDataManager.Active;
		if (gameData == null || gameData.titleData == null)
		{
			return;
		}
		msProductInfoRequested = true;

		foreach (ProductDefinition definition in gameData.titleData.GetProductSet())
		{
			string productId = definition.id;
			StoreManager.Instance.GetProductInfo(productId)
				.Where(product => product != null && product.metadata != null)
				.Subscribe(product =>
				{
					ProductInfo info = new ProductInfo();
					info.price = product.metadata.localizedPriceString;
					msInAppProductInfo[productId] = info;
				});
		}
	}

	/// <summary>
	/// Buys the product through the store; the title data grants it. The callback runs once.
	/// </summary>
	public static void PurchaseProduct(string productId, Action<PurchaseResult> onDone)
	{
		bool delivered = false;
		bool reported = false;
		Action<PurchaseResult> report = result =>
		{
			if (reported)
			{
				return;
			}
			reported = true;
			msPurchaseInProgress = false;
			if (onDone != null)
			{
				onDone(result);
			}
		};

		msPurchaseInProgress = true;
		StoreManager.Instance.Purchase(productId).Subscribe(
			product => { delivered = true; },
			error => { report(GetPurchaseResult(error)); },
			() => { report(delivered ? PurchaseResult.Success : PurchaseResult.Error); });
	}

	/// <summary>
	/// Store failures carry their reason; any other error comes from processing the delivered
	/// purchase, whose receipt was not accepted.
	/// </summary>
	static PurchaseResult GetPurchaseResult(Exception error)
	{
		StoreException storeError = error as StoreException;
		if (storeError == null)
		{
			return PurchaseResult.ValidationFailed;
		}

		switch (storeError.FailureReason)
		{
			case PurchaseFailureReason.UserCancelled:
				return PurchaseResult.Cancelled;
			case PurchaseFailureReason.SignatureInvalid:
				return PurchaseResult.ValidationFailed;
		}
		return PurchaseResult.Error;
	}

	//---------------------------------------------------------------------
	// Analytics, notifications, review, achievements
	//---------------------------------------------------------------------
	/// <summary>
	/// The parameters are key/value pairs, e.g. ("car", "Coupe", "coins", "120").
	/// </summary>
	public static void LogEvent(string name, params string[] kv)
	{
		AnalyticsProvider.CustomEvent(name, (object[])kv);
	}

	/// <summary>
	/// A push notification's data: "id" marks it handled once (PlayerData.LastNotificationId), and a
	/// "message" that arrives while the game is in focus is shown in the notification panel.
	/// </summary>
	public static void HandleNotification(Dictionary<string, object> data, bool inFocus)
	{
		if (data == null)
		{
			return;
		}

		object id;
		if (data.TryGetValue("id", out id) && id != null)
		{
			if (PlayerData.Instance.LastNotificationId.Value == id.ToString())
			{
				return;
			}
			PlayerData.Instance.LastNotificationId.Value = id.ToString();
		}

		object message;
		if (inFocus && data.TryGetValue("message", out message) && message != null)
		{
			NotificationPanel.Show(message.ToString());
		}
	}

	/// <summary>
	/// Asks once whether the player wants to rate the game.
	/// </summary>
	public static void AskForReview()
	{
		if (PlayerPrefs.GetInt(ksReviewAskedKey, 0) != 0)
		{
			return;
		}
		if (NativeDialogs.Instance == null)
		{
			return;
		}

		PlayerPrefs.SetInt(ksReviewAskedKey, 1);
		NativeDialogs.Instance.ShowMessageBox(
			"Rate the game",
			"Enjoying the game? Please take a moment to rate it.",
			new string[] { "Rate now", "No, thanks" },
			button =>
			{
				bool rate = button == 0;
				AnalyticsProvider.CustomEvent("review.prompt", "result", rate ? "rate" : "declined");
				if (rate)
				{
					Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
				}
			});
	}

	/// <summary>
	/// Each unlocked car's item id is its achievement id, reported while the player is signed in.
	/// </summary>
	public static void UpdateCarAchievements()
	{
		if (GameDataManager.Active == null || !SocialManager.Instance.authenticated)
		{
			return;
		}

		PlayerCarPrefabCollection collection = GameDataManager.Active.PlayerCars;
		for (int i = 0, numPrefabs = collection.NumberOfPrefabs; i < numPrefabs; ++i)
		{
			PlayerCar car = collection.GetObject(i);
			if (PlayerData.Instance.IsItemUnlocked(car.unlockable.itemId))
			{
				SocialManager.Instance.UnlockAchievement(car.unlockable.itemId);
			}
		}
	}
}
