using System;

/// <summary>
/// Read side of an on/off state, such as the game's pause.
/// </summary>
public interface IBinaryStateObservable
{
	bool Enabled { get; }

	/// <summary>
	/// Emits the new value on every change.
	/// </summary>
	IObservable<bool> Changed { get; }

	/// <summary>
	/// Emits each time the state turns on.
	/// </summary>
	IObservable<bool> OnEnable { get; }
}
