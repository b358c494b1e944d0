using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows queued notification messages one after another, each for a few seconds of real time.
/// </summary>
public class NotificationPanel : MonoBehaviour
{
	static NotificationPanel msInstance;
	static Queue<string> msQueue = new Queue<string>();

	/// <summary>
	/// True while a panel is in the scene and has a message showing or waiting; the game-over check
	/// waits for it.
	/// </summary>
	public static bool NotificationQueuedOrShowing
	{
		get { return msInstance != null && (msQueue.Count > 0 || msInstance.mShowing); }
	}

	public static void Show(string message)
	{
		if (string.IsNullOrEmpty(message))
			return;

		msQueue.Enqueue(message);
	}

	public GameObject panel;
	public Text messageText;
	public float displayTime = 3f;

	private bool mShowing = false;
	private float mHideTime;

	void Awake()
	{
		msInstance = this;
		panel.SetActive(false);
	}

	void OnDestroy()
	{
		if (msInstance == this)
			msInstance = null;
	}

	void Update()
	{
		// Real time, so messages also come and go while game time is stopped.
		float now = Time.realtimeSinceStartup;

		if (mShowing && now >= mHideTime)
		{
			mShowing = false;
			panel.SetActive(false);
		}

		if (!mShowing && msQueue.Count > 0)
		{
			messageText.text = msQueue.Dequeue();
			panel.SetActive(true);
			mShowing = true;
			mHideTime = now + displayTime;
		}
	}
}
