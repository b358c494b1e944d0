/*
 * Keeps the parent PowerUpBlow's in-range list current from trigger events. It ignores
 * Player-tagged colliders, colliders with no rigidbody, and the blow car's own body, and inserts
 * each collider beside others of the same rigidbody so the blow loop can skip repeats.
 */
using UnityEngine;

public class PowerUpBlowSensor : MonoBehaviour {
	[HideInInspector]
	public PowerUpBlow mBlow;
	
	void Start()
	{
		mBlow = transform.parent.GetComponent<PowerUpBlow>();
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player")
		{
			return;
		}
		// If Start found no PowerUpBlow, this collider only triggers a retry of the lookup and is
		// not recorded.
		if(mBlow == null)
		{
			mBlow = transform.parent.GetComponent<PowerUpBlow>();
		}
		else
		{
			if(other == null || other.attachedRigidbody == null || other.attachedRigidbody == mBlow.myRigidbody)
				return;

			int count = mBlow.mBodiesInRange.Count;

			Rigidbody rigidBody = other.attachedRigidbody;

			Rigidbody lastBody = null;

			int i = 0;
			// Finds the end of an existing run for this body, otherwise the list end. For
			// [A1,A2,B1] and a new A3, the loop breaks at index 2, giving [A1,A2,A3,B1].
			for (; i < count; i++) 
			{
				if(mBlow.mBodiesInRange[i].collider == other) //we already have this exact collider
					return;

				if(mBlow.mBodiesInRange[i].body != lastBody)
				{
					if(lastBody == rigidBody) //we just found a collider with the same rigidbody
						break;

					lastBody = mBlow.mBodiesInRange[i].body;
				}
			}

			mBlow.mBodiesInRange.Insert(i, new PowerUpBlow.ColliderBodyPair() {collider = other, body = rigidBody });
		}
	}
	void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player")
		{
			return;
		}
		// Only the first entry matching this exact collider is removed, and mBlow must already be
		// set.
		int count = mBlow.mBodiesInRange.Count;
		
		for (int i = 0; i < count; i++) 
		{
			if(mBlow.mBodiesInRange[i].collider == other)
			{
				mBlow.mBodiesInRange.RemoveAt(i);
				break;
			}
		}
	}
}
