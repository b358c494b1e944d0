/*
 * Shows and hides a pause panel, either by fading its CanvasGroup alpha with LeanTween or by
 * playing Animator states, and reports each stage through events. On the fade path, OnShown fires
 * once the fade-in completes, OnClosing fires as soon as closing starts, and OnHidden fires after
 * the fade-out. If nothing listens to OnHidden, the panel deactivates itself. The button handlers
 * only forward clicks to their events.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;

public class PauseCanvas : MonoBehaviour {
	public delegate void AnimationEvent();

	/// <summary>
	/// These flags stay set while a fade is running, so a repeated enable or Close does not start a
	/// second tween.
	/// </summary>
	private bool mShowing = false;
	private bool mHiding = false;

	public bool groupFadeIn = false;
	public float fadeInDuration = 0.5f;
	public GameObject blackOutFinal = null;

	public event AnimationEvent OnShown;
	public event AnimationEvent OnClosing;
	public event AnimationEvent OnHidden;

	public event AnimationEvent OnBackBtnClick;
	public event AnimationEvent OnResumeBtnClick;
	public event AnimationEvent OnRestartBtnClick;

	//  Public Methods  ///////////////////////////////////////////////////////

	void OnEnable() {
		if (groupFadeIn) {
			if (mShowing) {
				return;
			}

			mShowing = true;

			 var canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
			// The tween ignores time scale so the fade still runs while the game is paused with a
			// time scale of zero.
			LeanTween.value(canvasGroup.gameObject, 0f, 1f, fadeInDuration)
				.setOnUpdate((float alpha) => {
					canvasGroup.alpha = alpha;
				}).setIgnoreTimeScale(true).setOnComplete(_ => {
					mShowing = false;
					OnShownAnimationCompleted();
				});
		} else {
			var animator = GetComponent<Animator>();
			animator.Play("PanelShow");
		}
	}

	/// <summary>
	/// A subscriber to OnHidden takes over deactivation; PauseMenu subscribes to it and decides for
	/// itself whether to deactivate.
	/// </summary>
	void Disable() {
		if (OnHidden != null) {
			OnHidden();
		} else {
			gameObject.SetActive(false);
		}
	}

	// Private Methods  //////////////////////////////////////////////////////

	void OnShownAnimationCompleted() {
		if (OnShown != null) {
			OnShown();
		}
	}

	void Update() {
		if (Input.GetKeyUp(KeyCode.Escape)
			|| InControl.InputManager.ActiveControllerDevice.Action2.WasReleased
			|| InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Pause).WasReleased && !GameScene.BackKeyHandled) {
			// The flag is set before closing so that other back-key handlers reading it can skip
			// the same key release.
			GameScene.BackKeyHandled = true;
			Close();
		}
	}

	public void Close() {
		if (groupFadeIn) {
			if (mHiding) {
				return;
			}

			mHiding = true;

			var canvasGroup = GetComponent<CanvasGroup>();
			LeanTween.value(canvasGroup.gameObject, 1f, 0f, fadeInDuration)
				.setOnUpdate((float alpha) => {
					canvasGroup.alpha = alpha;
				}).setIgnoreTimeScale(true).setOnComplete(_ => {
					mHiding = false;
					Disable();
				});
		} else {
			var animator = GetComponent<Animator>();
			animator.Play("PanelHide");
		}

		// This fires right after the fade or animation starts, not when it ends, in both modes.
		if (OnClosing != null) {
			OnClosing();
		}
	}	

	public void BackBtnClick() {
		if (OnBackBtnClick != null) {
			OnBackBtnClick();
		}
	}

	public void ResumeBtnClick() {
		if (OnResumeBtnClick != null) {
			OnResumeBtnClick();
		}
	}

	public void RestartBtnBlick() {
		if (OnRestartBtnClick != null) {
			OnRestartBtnClick();
		}
	}
}
