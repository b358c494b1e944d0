using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The trigger messages the physics engine would send in the game scene, which the stand-in does
	/// not simulate: when a collider of the active player's car starts to overlap the trigger of a
	/// coin or cone on the road, the pickup gets OnTriggerEnter with that collider, once per entry.
	/// </summary>
	public class TriggerContacts : MonoBehaviour
	{
		private HashSet<Collider> mInside = new HashSet<Collider>();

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
		}
	}
}
