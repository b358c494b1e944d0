using UnityEngine;

/// <summary>
/// One reason to stop game time; an object may hold several. The lock only counts while the
/// component is enabled, so a destroyed or disabled lock releases the time.
/// </summary>
public class TimeLock : MonoBehaviour
{
	private bool mLocked = false;

	public void Lock()
	{
		SetLock(true);
	}

	public void Unlock()
	{
		SetLock(false);
	}

	public void SetLock(bool locked)
	{
		mLocked = locked;
		TimeManager.SetLock(this, locked && isActiveAndEnabled);
	}

	private void OnEnable()
	{
		if (mLocked)
			TimeManager.SetLock(this, true);
	}

	private void OnDisable()
	{
		TimeManager.SetLock(this, false);
	}
}
