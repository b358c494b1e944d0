/*
 * Keeps the device screen awake and lets it sleep only once AllowSleep has gone 15 real seconds
 * without a StayAwake call. Both static entry points lazily create one persistent ScreenLock
 * object, and its LateUpdate applies the delayed change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScreenLock : MonoBehaviour
{
	public static readonly float kMinTimeBeforeAllowingSleep = 15f;
	private static AndroidJavaObject msAndroidActivity;
	private static AndroidJavaObject msAndroidApplication;
	private static ScreenLock msObjectInstance;
	private static bool msSleepAllowed;
	private static bool msAllowSleep;
	private static float msAllowSleepAfter;

	void LateUpdate ()
	{
		// Only the instance created by InitObject acts; any other ScreenLock component returns
		// here.
		if (msObjectInstance != this)
		{
			return;
		}
		// realtimeSinceStartup ignores Time.timeScale, so the delay keeps counting while game time
		// is stopped.
		if (msAllowSleep && Time.realtimeSinceStartup > msAllowSleepAfter)
		{
			SetStayAwake(false);
			msSleepAllowed = true;
			msAllowSleep = false;
		}
	}

	private static void SetStayAwake(bool stayAwake)
	{
        Screen.sleepTimeout = stayAwake ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    private static void InitObject()
    {
        if (msObjectInstance != null) {
            return;
        }
        var newGO = new GameObject ("ScreenLock");
        msObjectInstance = newGO.AddComponent<ScreenLock> ();
        DontDestroyOnLoad (newGO);
        
        SetStayAwake(true);

        msSleepAllowed = false;
    }

	public static void StayAwake()
	{
		InitObject();
		if (msSleepAllowed)
		{
			SetStayAwake (true);
			msSleepAllowed = false;
		}

		msAllowSleep = false;
	}
	
	public static void AllowSleep()
	{
		InitObject();
		// A repeated call does not push the deadline back.
		if (!msAllowSleep)
		{
			msAllowSleep = true;
			msAllowSleepAfter = Time.realtimeSinceStartup + kMinTimeBeforeAllowingSleep;
		}
	}
}
