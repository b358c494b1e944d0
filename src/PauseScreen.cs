/*
 * Pause overlay that shows the active car's damage and crash stats when enabled and turns button
 * presses into events for other code to handle. Disabling the screen raises OnDisabled and then
 * drops every handler, so listeners must subscribe again each time it is shown. The back input
 * resumes by raising the same event as the Play button.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class PauseScreen : MonoBehaviour
{ 
    public delegate void AnimationEvent();

    public Text damageCausedText;
    public string damageCausedTextFormat = "{0:#,0}";
    public Text mostDamageCausedText;
    public Text crashesCausedText;
    public Image crashesBar;

    public event AnimationEvent OnPlayBtnClick;
    public event AnimationEvent OnHomeBtnClick;
    public event AnimationEvent OnRestartBtnClick;
    public event AnimationEvent OnDisabled;

    void OnEnable ()
    {
        if (PlayerCar.active != null) {
            long damageCaused = (long)PlayerCar.active.damageCaused.Value;

            if (damageCausedText != null) {
                damageCausedText.text = string.Format(damageCausedTextFormat, damageCaused);
            }

            if (mostDamageCausedText != null) {
                mostDamageCausedText.text = string.Format(damageCausedTextFormat, PlayerData.Instance.BestCrash.ValueLong);
            }

            int crashes = PlayerCar.active.crashesTotal;

            if (crashesCausedText != null) {
                // Unlike the bar's cap, the text shows crashesTotal as is.
                crashesCausedText.text = "" + crashes;
            }

            if (crashesBar != null) {
                // Example: 30 crashes fill the bar to 0.3; 100 or more fill it completely.
                crashesBar.fillAmount = Mathf.Min(crashes / 100f, 1f);
            }
        }
	}

    
    public void PlayBtnClick()
    {
        if (OnPlayBtnClick != null) {
            OnPlayBtnClick();
        }
    }

    
    public void HomeBtnClick()
    {
        if (OnHomeBtnClick != null) {
            OnHomeBtnClick();
        }
    }

    public void RestartBtnClick()
    {
        if (OnRestartBtnClick != null) {
            OnRestartBtnClick();
        }
    }
    
    void OnDisable()
    {
        if (OnDisabled != null) {
            OnDisabled();
        }
        // All handlers are cleared after OnDisabled runs, so no subscriber stays attached across
        // pause sessions.
        OnDisabled = null;
        OnPlayBtnClick = null;
        OnHomeBtnClick = null;
        OnRestartBtnClick = null;
    }

    void Update ()
    {
        // && binds tighter than ||, so BackKeyHandled guards only the Back control; Escape and
        // Action2 always resume.
        if (Input.GetKeyUp(KeyCode.Escape) 
            || InputManager.ActiveControllerDevice.Action2.WasReleased 
            || (InputManager.ActiveDevice.GetControl(InputControlType.Back).WasReleased 
            && !GameScene.BackKeyHandled)) {
            GameScene.BackKeyHandled = true;
            if (OnPlayBtnClick != null) {
                OnPlayBtnClick();
            }
        }
    }
}
