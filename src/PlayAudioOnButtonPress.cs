/*
 * Plays the sound named by audioID through AudioController each time the Button on the same object
 * is clicked, using a listener added in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlayAudioOnButtonPress : MonoBehaviour {
    public string audioID;

	// Use this for initialization
	public void Awake ()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(PlayAudio);	
	}
    
    void PlayAudio()
    {
        AudioController.Play(audioID);
    }
}
