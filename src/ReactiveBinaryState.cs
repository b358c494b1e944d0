using System;

using UniRx;

/// <summary>
/// An on/off state that reports its changes; enabling an enabled state reports nothing.
/// </summary>
public class ReactiveBinaryState : IBinaryStateObservable
{
	private bool mEnabled;
	private Subject<bool> mChanged = new Subject<bool>();

	public ReactiveBinaryState(bool enabled)
	{
		mEnabled = enabled;
	}

	public bool Enabled
	{
		get { return mEnabled; }
	}

	public IObservable<bool> Changed
	{
		get { return mChanged; }
	}

	public IObservable<bool> OnEnable
	{
		get { return mChanged.Where(enabled => enabled); }
	}

	public void Enable()
	{
		SetEnabled(true);
	}

	public void Disable()
	{
		SetEnabled(false);
	}

	private void SetEnabled(bool enabled)
	{
		if (mEnabled == enabled)
			return;

		mEnabled = enabled;
		mChanged.OnNext(enabled);
	}
}
