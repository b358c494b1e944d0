/*
 * Toggles the game's mute setting and shows the matching sprite. The button is visible and
 * pressable only while a game scene is active and the game has not started.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundBtn : MonoBehaviour {
	private bool mActive;
    public Image mImage;
    private Button mButton;
    private bool mInteractable = false;

    public Sprite SoundOnBtn;
    public Sprite SoundOffBtn;

	void UpdateSprite() 
	{
        if(mImage == null) {
            return;
        }
		if(mActive) {
			mImage.sprite = SoundOnBtn;	
		}
		else {
			mImage.sprite = SoundOffBtn;
		}		
	}

    void Start () {
        mButton = GetComponent<Button>();
        if(mButton != null) {
            mButton.interactable = false;
            mInteractable = false;
        }

		// mActive means sound on, the inverse of GameSettings.Muted.
		mActive = !GameSettings.Muted;

		UpdateSprite();
    }
	
	void Update () {
        if(mButton == null || mImage == null) {
            return;
        }
        if (GameSceneManager.Active != null && !GameSceneManager.GameStarted)
        {
			// Alpha decides visibility here: nonzero shows the image before the game starts, and 0
			// hides it otherwise.
			mImage.color = new Color(255.0f,255.0f,255.0f, 255.0f);
            // mInteractable mirrors the last value set, so interactable is only assigned when it
            // changes.
            if(!mInteractable) {
                mButton.interactable = true;
                mInteractable = true;
            }
        }
        else 
        {
			mImage.color = new Color(255.0f,255.0f,255.0f, 0.0f);
            if(mInteractable) {
                mButton.interactable = false;                
                mInteractable = false;
            }
        }
	}

	public void Clicked()
	{
		mActive = !mActive;
		GameSettings.Muted = !mActive;

		// Without an AudioVolumeController, each click sets the listener volume to
		// GameSettings.MaxVolume, whether muting or unmuting.
		if (AudioVolumeController.Active == null)
		{
			AudioListener.volume = GameSettings.MaxVolume;
		}
		
		UpdateSprite();		
	}
}
