using UnityEngine;

/// <summary>
/// Sits on a car's extra rigidbodies (a truck's trailer and hanger) and hands their collisions to
/// the owning car. A disabled delegate (a trailer cut loose) no longer belongs to the car.
/// </summary>
public class CarBodyDelegate : MonoBehaviour
{
	public Car Delegate;

	/// <summary>
	/// The engine sends collisions to disabled scripts too, so enabled is checked here.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (enabled && Delegate != null) {
			Delegate.OnCollisionEnter(collision);
		}
	}
}
