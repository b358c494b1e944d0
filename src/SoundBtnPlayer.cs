/*
 * Drives a sound on/off button. The mActive flag is the inverse of GameSettings.IceMuted and picks
 * the sprite shown. Each frame it also sets the active player car's IceTruck music volume to 0.5
 * or 0. The IceTruck is looked up again in Update because PlayerCar.active may not exist yet at
 * Start. Clicked flips the flag and writes it back to the settings; it is called both by the
 * controller check in Update and as a public entry point.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class SoundBtnPlayer : MonoBehaviour {

    bool mActive;
    public Image mImage;
    IceTruck mIceTruck;
    public Sprite SoundOnBtn, SoundOffBtn;

    private void UpdateSprite()
    {
        if(mImage == null)
            return;
        
        if (mActive)
        {
            mImage.sprite = SoundOnBtn;
        }
        else
        {
            mImage.sprite = SoundOffBtn;
        } 
    }

    void Start()
    {
        mActive = !GameSettings.IceMuted;
        UpdateSprite();
        if (PlayerCar.active != null)
        {
			mIceTruck = PlayerCar.active.GetComponent<IceTruck>();
        }
    }

    void Update()
    {
        if (mIceTruck == null && PlayerCar.active != null)
        {
			mIceTruck = PlayerCar.active.GetComponent<IceTruck>();
        }

        var device = InputManager.ActiveDevice;

        // Action1 toggles on any device; Action3 toggles only on TV platforms.
        if(device.GetControl(InputControlType.Action1).WasPressed || (device.GetControl(InputControlType.Action3).WasPressed && GamePlatform.IsTV))
        {
            Clicked();
        }

        if (mIceTruck == null)
            return;

        if (mActive)
        {
            mIceTruck.music.volume = 0.5f;
        }
        else
        {
            mIceTruck.music.volume = 0.0f;
        }
    }

    public void Clicked()
    {
        mActive = !mActive;
        GameSettings.IceMuted = !mActive;
        // With no AudioVolumeController present, the global listener volume is reset to
        // GameSettings.MaxVolume.
        if(AudioVolumeController.Active == null)
            AudioListener.volume = GameSettings.MaxVolume;
        
        UpdateSprite();
    }
}
