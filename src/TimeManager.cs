using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Game time under the TimeLocks: while any lock is held the game is paused and Time.timeScale is
/// 0; when the last lock is released the time scale from before the first lock comes back.
/// </summary>
public static class TimeManager
{
	static HashSet<TimeLock> msLocks = new HashSet<TimeLock>();
	static float msUnlockedTimeScale = 1f;

	public static bool IsPaused
	{
		get { return msLocks.Count > 0; }
	}

	/// <summary>
	/// The smoothed frame time, 0 while paused.
	/// </summary>
	public static float smoothDeltaTime
	{
		get { return IsPaused ? 0f : Time.smoothDeltaTime; }
	}

	internal static void SetLock(TimeLock timeLock, bool locked)
	{
		if (locked)
		{
			if (!msLocks.Add(timeLock))
				return;

			if (msLocks.Count == 1)
			{
				msUnlockedTimeScale = Time.timeScale;
				Time.timeScale = 0f;
			}
		}
		else
		{
			if (!msLocks.Remove(timeLock))
				return;

			if (msLocks.Count == 0)
			{
				Time.timeScale = msUnlockedTimeScale;
			}
		}
	}
}
