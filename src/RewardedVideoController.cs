/*
 * Runs the post-game rewarded-video flow. RewardConstants must offer a reward and GameScene must
 * have a matching video; then the TV panel opens with cancel and play callbacks. Otherwise the
 * stored resume callback runs at once, and the cancel and play paths also call it.
 */
using UnityEngine;

public class RewardedVideoController : MonoBehaviour {
	public delegate void OnFinished();
	OnFinished ResumeRegularExecution;
	
	public TVScreen rewardedVideoPanel;

	static RewardedVideoController msInstance;
	public static RewardedVideoController Instance { get { return msInstance; } }
	
	RewardConstants.RewardType rewardType;
	int rewardAmount;

	public void Start() {
		// Instance is null until this component's Start has run.
		msInstance = this;
	}

	public void CheckAndStart(OnFinished resumeRegularExecution) {
		ResumeRegularExecution = resumeRegularExecution;
		
		GameScene.TVBeforeStart = false;
		
		// Both values are overwritten by the out parameters of the next call.
		rewardAmount = 3;
		rewardType = RewardConstants.RewardType.Coins;
		
		bool isRewardAvailable = RewardConstants.CheckForPostGameRewardOffer((int)PlayerCar.active.coinsCollected, out rewardType, out rewardAmount);
		if(isRewardAvailable) {
			if (GameScene.IsRewardedVideoAvailable(rewardType == RewardConstants.RewardType.Dynamite ? "dynamite" : "coins"))
			{
				// The offer is recorded before the panel opens, so the cool-off starts whether or
				// not the player watches.
				RewardConstants.PostGameRewardOfferShown();
				string ofLoc = "postgame";
				string ofType = rewardType == RewardConstants.RewardType.Coins ? "coins" : "dynamite";
				AnalyticsProvider.CustomEvent("reward.offered", "location", ofLoc, "type", ofType);
				rewardedVideoPanel.SetRewardsAndActivate(rewardType, (ELong)rewardAmount, VideoCancelled, StartPlaying);
				ScreenManager.Active.OpenPanel("TV-Panel");
				return;
			}
		}
		
		Debug.Log("I have nothing to show");
		resumeRegularExecution();
	}
	
	void StartPlaying()
	{
		string ofLoc = "postgame";
		string ofType = rewardType == RewardConstants.RewardType.Coins ? "coins" : "dynamite";
		GameScene.ShowRewardedVideo((bool success) => {
			if (success) {
				if (rewardType == RewardConstants.RewardType.Coins) {
					// Coins also add to CoinsEarned and trigger the panel's success display;
					// dynamite is only credited.
					PlayerData.Instance.Coins.CreditAmount(rewardAmount);
					PlayerData.Instance.CoinsEarned.AddAmount(rewardAmount);
					rewardedVideoPanel.OnSuccess();
				} else {
					PlayerData.Instance.Dynamite.CreditAmount(rewardAmount);
				}
				AnalyticsProvider.CustomEvent("reward.completed", "location", ofLoc, "type", ofType);
			}
			ResumeRegularExecution();
		});
		AnalyticsProvider.CustomEvent("reward.shown", "location", ofLoc, "type", ofType);
	}
	
	void VideoCancelled()
	{
		// Recording the denial starts the denial cool-off before play resumes.
		RewardConstants.RewardVideoDenied();
		ResumeRegularExecution();
	}
}
