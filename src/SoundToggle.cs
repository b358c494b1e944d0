/*
 * Links a Toggle to the Muted preference both ways, with the toggle on meaning sound is on.
 * Changes to the preference update the toggle, and toggle changes update the preference and play
 * the mute or unmute sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Toggle))]
public class SoundToggle : MonoBehaviour
{
    public string soundOnMute;
    public string soundOnUnMute;

    // Use this for initialization
    void Start ()
    {
        var toggle = GetComponent<Toggle>();
        
        PlayerPrefsManager.Instance.Muted.Subscribe(muted => {
            // Setting isOn to a new value raises onValueChanged, so a change to the preference
            // also plays the matching sound.
            toggle.isOn = !muted;
        }).AddTo(this);

        toggle.onValueChanged.AddListener(isOn =>
        {
            bool muted = PlayerPrefsManager.Instance.Muted.Value;
            // The preference is written only when it disagrees with the toggle, which stops the
            // two bindings from feeding each other in a loop.
            if (muted == isOn)
            {
                PlayerPrefsManager.Instance.Muted.Value = !isOn;
            }

            if (PlayerPrefsManager.Instance.Muted.Value)
            {
                AudioController.Play(soundOnMute);
            }
            else
            {
                AudioController.Play(soundOnUnMute);
            }
        });
    }
}
