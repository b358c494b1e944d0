using UnityEngine;
using UniRx;

/// <summary>
/// A power-up component. Car.ReplacePowerUp puts it on the car's GameObject and calls AddToCar.
/// </summary>
public interface IPowerUp
{
	void AddToCar(Car car, PlayerCar playerCar, Rigidbody rigidBody);

	/// <summary>
	/// Progress from 0 to 1 for the UI; null when the power-up has none.
	/// </summary>
	ReactiveProperty<float> GetCooldown();

	string GetName();
}
