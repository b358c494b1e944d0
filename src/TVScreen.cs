/*
 * Reward offer screen. SetRewardsAndActivate stores an exit callback and a play callback and shows
 * the amount. The exit button and back inputs run the exit callback, the play button runs the play
 * callback, and OnSuccess plays a sound and reveals the coin animation.
 */
using UnityEngine;
using UnityEngine.UI;
public class TVScreen : MonoBehaviour
{
	/// <summary>
	/// Set to the screen that most recently ran Awake.
	/// </summary>
	public static TVScreen Instance;

	public delegate void OnCancelled();
	private OnCancelled ResumeRegularExecution;

	public delegate void OnPlayPress();
	private OnPlayPress PlayPressed;

	public Text RewardAmount;
	public string CashEarnedSound;
	public Animator CoinRewardAnimation;

	public void SetRewardsAndActivate(RewardConstants.RewardType type, ELong amount, OnCancelled resumeRegularExecution, OnPlayPress playPressed)
	{
		ResumeRegularExecution = resumeRegularExecution;
		PlayPressed = playPressed;
		if(RewardAmount != null) { RewardAmount.text = amount.ToString(); }
	}

	public void Awake()
	{
		Instance = this;
	}

	public void OnExitButton()
	{
		ResumeRegularExecution();
	}

	public void OnPlayButton()
	{
		PlayPressed();
	}

	void OnDestroy()
	{
		Instance = null;
	}


	void Update()
	{
		// The BackKeyHandled check applies only to the Back control; Escape and Action2 fire
		// regardless. Setting the flag lets other handlers see the back press as used.
		if (Input.GetKeyUp(KeyCode.Escape) || InControl.InputManager.ActiveControllerDevice.Action2.WasReleased || (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Back).WasReleased && !GameScene.BackKeyHandled))
		{
			GameScene.BackKeyHandled = true;
			ResumeRegularExecution();
		}
	}

	public void OnSuccess()
	{
		AudioController.Play(CashEarnedSound);
		CoinRewardAnimation.gameObject.SetActive(true);
	}
}
