/*
 * Fills the game-over stats from the active PlayerCar and the stored best crash when the screen is
 * enabled. It also starts scene transitions back into the game or to the menu. The Home path sets
 * MenuSceneManager.initiallyOpen, so the menu scene opens "CarMenu" in place of its main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using Solvaro;
using UniRx;

public class GameOverScreen : MonoBehaviour 
{
    public Text damageCausedText;
    public string damageCausedTextFormat = "{0:#,0}";
    public Text mostDamageCausedText;
    public Text crashesCausedText;
    public Image crashesBar;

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
                // The count shown is one more than crashesTotal; for example, 49 crashes shows
                // "50".
                crashesCausedText.text = "" + (crashes + 1);
            }

            if (crashesBar != null) {
                // The bar fills one hundredth per crash after the same +1, capped at full: 49
                // crashes gives 0.5, and 99 or more gives 1.
                crashesBar.fillAmount = Mathf.Min(((float)crashes + 1) / 100f, 1f);
            }
        }
	}

    public void PlayBtnClick()
    {
        // The callback runs when the transition activates the scene; the transition continues only
        // after the launched game has rendered its first frame.
        TransitionManager.StartTransition((transition) => {
            // called at scene transition time (scene manager activation start)
            var launchGame = SingletonDataObject<GameDataManager>.Active.LaunchGame();
            if (transition != null)
            {
                launchGame.AfterFirstFrame().Subscribe(_ =>
                {
                    transition.Continue();
                });
            }
        }, false);
    }

    public void HomeBtnClick()
    {
        TransitionManager.StartTransition((transition) => {
            // called at scene transition time (scene manager activation start)
            SingletonDataObject<GameDataManager>.Active.LaunchMenu();
            MenuSceneManager.initiallyOpen = "CarMenu";
            
            if (transition != null) {
                transition.Continue();
            }
        }, false);
    }

    public void StatsBtnClick()
    {
    }

    private void Update ()
    {
        // Because && binds tighter than ||, BackKeyHandled guards only the Back control; Escape or
        // Action2 go home even when the back key was already handled.
        if (Input.GetKeyUp(KeyCode.Escape) 
            || InputManager.ActiveControllerDevice.Action2.WasReleased 
            || (InputManager.ActiveDevice.GetControl(InputControlType.Back).WasReleased 
            && !GameScene.BackKeyHandled)) {
            GameScene.BackKeyHandled = true;
            HomeBtnClick();
        }
    }
}
