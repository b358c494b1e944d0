using UnityEngine;

public class GameSettings
{
	private static GameSettings msInstance;

	/// <summary>
	/// Read from PlayerPrefs when first used and kept in memory. The setter also writes PlayerPrefs.
	/// </summary>
	private bool mIceMuted = PlayerPrefs.GetInt("IceMuted", 0) != 0;

	public static GameSettings Instance
	{
		get
		{
			if (msInstance == null)
				msInstance = new GameSettings();
			return msInstance;
		}
	}

	public static bool Muted
	{
		get { return PlayerPrefsManager.Instance.Muted.Value ; }
		set { PlayerPrefsManager.Instance.Muted.Value = value; }
	}

	public static bool IceMuted
	{
		get { return Instance.mIceMuted; }
		set 
		{ 
			Instance.mIceMuted = value;
			PlayerPrefs.SetInt("IceMuted", value ? 1 : 0);
		}
	}

	public static float MaxVolume
	{
		// 0 when muted, 1 otherwise. GameSceneManager uses it for the listener volume when no
		// volume controller is active.
		get { return ( Muted == true ) ? 0f : 1f ; }
	}
}
