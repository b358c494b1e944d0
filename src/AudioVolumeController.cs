/*
 * Keeps the most recently awakened instance as Active and sets the global listener volume to 0 or
 * 1 to follow the saved muted setting.
 */
using System;
using UnityEngine;
using UniRx;

public class AudioVolumeController : MonoBehaviour {
	private static AudioVolumeController msActive;
	public static AudioVolumeController Active
	{
		get { return msActive; }
	}

	void Awake () {
		msActive = this;
	}

	// Use this for initialization
	void Start () {
		ReactiveProperty<bool> muted = PlayerPrefsManager.Instance.Muted;
		// AddTo ends the subscription when this component is destroyed.
		muted.Subscribe( ( isMuted ) => AudioListener.volume = isMuted ? 0 : 1 ).AddTo( this );
	}

	void OnDestroy()
	{
		if ( msActive == this )
		{
			msActive = null;
		}
	}
}
