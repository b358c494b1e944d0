using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The trigger messages the physics engine would send in the game scene, which the stand-in does
	/// not simulate: when a collider of the active player's car starts to overlap the trigger of a
	/// coin or cone on the road, the pickup gets OnTriggerEnter with that collider, once per entry.
	/// A trigger of the player's car itself (the blow power-up's sensor) gets OnTriggerEnter and
	/// OnTriggerExit for the colliders of traffic it starts and stops overlapping.
	/// </summary>
	public class TriggerContacts : MonoBehaviour
	{
		private HashSet<Collider> mInside = new HashSet<Collider>();
		private HashSet<(Collider, Collider)> mSensed = new HashSet<(Collider, Collider)>();

		void LateUpdate()
		{
			PlayerCar player = PlayerCar.active;
			Autobahn autobahn = Autobahn.Instance;
			HashSet<Collider> inside = new HashSet<Collider>();
			if (player != null && autobahn != null && autobahn.CollectablesPool != null)
			{
				List<Collider> body = new List<Collider>();
				foreach (Collider c in player.GetComponentsInChildren<Collider>())
				{
					if (!c.isTrigger && !(c is WheelCollider))
					{
						body.Add(c);
					}
				}
				Transform pool = autobahn.CollectablesPool.transform;
				for (int i = 0; i < pool.childCount; ++i)
				{
					Transform pickup = pool.GetChild(i);
					Collider trigger = pickup.GetComponent<Collider>();
					if (!pickup.gameObject.activeInHierarchy || trigger == null || !trigger.isTrigger)
					{
						continue;
					}
					Collider hit = body.Find(c => c.bounds.Intersects(trigger.bounds));
					if (hit == null)
					{
						continue;
					}
					inside.Add(trigger);
					if (!mInside.Contains(trigger))
					{
						pickup.SendMessage("OnTriggerEnter", hit, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			mInside = inside;
			SensorContacts(player, autobahn);
		}

		void SensorContacts(PlayerCar player, Autobahn autobahn)
		{
			HashSet<(Collider, Collider)> sensed = new HashSet<(Collider, Collider)>();
			if (player != null && autobahn != null && autobahn.VehiclesPool != null)
			{
				Collider[] traffic = autobahn.VehiclesPool.GetComponentsInChildren<Collider>();
				foreach (Collider sensor in player.GetComponentsInChildren<Collider>())
				{
					if (!sensor.isTrigger)
					{
						continue;
					}
					foreach (Collider other in traffic)
					{
						if (other.isTrigger || other is WheelCollider || !sensor.bounds.Intersects(other.bounds))
						{
							continue;
						}
						sensed.Add((sensor, other));
						if (!mSensed.Contains((sensor, other)))
						{
							sensor.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
						}
					}
				}
			}
			foreach ((Collider sensor, Collider other) in mSensed)
			{
				if (sensor != null && other != null && !sensed.Contains((sensor, other)))
				{
					sensor.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
				}
			}
			mSensed = sensed;
		}
	}
}
