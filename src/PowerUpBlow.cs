/*
 * Drives the player car with a constant rearward engine force and pushes other bodies out of a
 * cone in front of the engine. A child sensor fills mBodiesInRange with collider and rigidbody
 * pairs grouped by body. Each FixedUpdate walks that list once: it pushes each dynamic body in
 * range, and crashes kinematic cars it catches. AddToCar must run first, because it supplies the
 * player car and rigidbody and sizes the sensor to blowRange.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UniRx;

public class PowerUpBlow : MonoBehaviour , IPowerUp {

	public Transform engine;

	public SphereCollider sensor;
	public float blowRange;
	public float blowForce;
	public float blowAngle;
	public float blowAngleMax;

	private PlayerCar mPlayerCar;

	public void AddToCar(Car c, PlayerCar p, Rigidbody r)
	{
		mPlayerCar = p;
		myRigidbody = r;

		sensor.radius = blowRange;

	}
	
	public Rigidbody myRigidbody;
	
	public float force = 1000f;


	public struct ColliderBodyPair
	{
		public Collider collider;
		public Rigidbody body;
	}
	
	public List<ColliderBodyPair> mBodiesInRange = new List<ColliderBodyPair>();

	void FixedUpdate()
	{
		if(!GameSceneManager.GameStarted)
		{
			// Before the game starts the car body is held fully still.
			myRigidbody.constraints = RigidbodyConstraints.FreezeAll;
			return;
		}

		if(mPlayerCar.car.HasCrashed == false)
		{
			myRigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		}
		else
		{
			myRigidbody.constraints = RigidbodyConstraints.None;
		}

		Vector3 pos = engine.position;
		Vector3 myForward = engine.transform.TransformDirection(Vector3.forward);

		Vector3 force;

		if(mPlayerCar.car.HasCrashed == false)
		{
			// The thrust has magnitude force along the engine's local back axis and is applied
			// only while the car is uncrashed.
			force = engine.transform.TransformVector(Vector3.back * this.force);
			myRigidbody.AddForceAtPosition(force, pos);
		}

		// blowAngle bounds the full-strength inner cone and blowAngleMax the outer edge. For 30
		// and 60 degrees the cosines are about 0.866 and 0.5.
		float blowAngleMaxCos = Mathf.Cos(blowAngle * Mathf.Deg2Rad);
		float blowAngleMinCos = Mathf.Cos(blowAngleMax * Mathf.Deg2Rad);
		float blowRangeSquare = blowRange * blowRange;

		int bodyCount = mBodiesInRange.Count;
		Rigidbody lastBody = null;

		for (int i = 0; i < bodyCount; i++)
		{
			// The sensor keeps colliders of one rigidbody next to each other, so skipping repeats
			// pushes each body once. A body destroyed while in range is skipped.
			if(mBodiesInRange[i].body == lastBody || mBodiesInRange[i].body == null)
				continue;
	
			lastBody = mBodiesInRange[i].body;

			Debug.DrawLine(lastBody.position, pos);

			Vector3 vectorToObject = lastBody.position - pos;

			float distanceSquare = vectorToObject.sqrMagnitude;

			if(distanceSquare < blowRangeSquare)
			{							

				Vector3 blowDir = vectorToObject;
				blowDir.y = 0f;
				blowDir.Normalize();
	
				float dot = Vector3.Dot(blowDir, myForward);
				float dotBack = Vector3.Dot(blowDir, -myForward);
				
				// dotBack < 0 is the same as dot > 0, so bodies behind the engine are never
				// affected even if blowAngleMax exceeds 90 degrees.
				if((dot) >= blowAngleMinCos && dotBack < 0f)
				{

					if(!lastBody.isKinematic)
					{
						float distance = Mathf.Sqrt(distanceSquare);
						// The push falls off linearly with distance: at distance 3 with blowRange
						// 10, level is 0.7.
						float level = 1f - distance/blowRange;
						
						
						if(dot < blowAngleMaxCos) 
						{
							// Between the inner and outer cones the level fades linearly. With
							// cosines 0.866 and 0.5 and dot 0.683, level is scaled by about 0.5.
							level *= ((dot - blowAngleMinCos)/(blowAngleMaxCos - blowAngleMinCos));
						}
						
						Vector3 colP = lastBody.position;
						colP.y = 0f;
						
						// A random lift of 0.1 to 0.3 is added before scaling, and the force acts
						// at the body's position dropped to height zero.
						lastBody.AddForceAtPosition((blowDir + new Vector3(0, 0.10f + 0.20f * Random.value,0)) * level * blowForce, colP);
					}
					else
					{
						if(lastBody.GetComponent<Car>() != null)
						{
							Car c = lastBody.GetComponent<Car>();
							c.Crash(0f,false);
							// The car is steered to -1 when its lane is at or below the player's,
							// otherwise +1. The integer Random.Range gives damage from 3000 to
							// 5999.
							c.SteerTo((c.Lane <= mPlayerCar.car.Lane)  ? -1 : 1 );
							c.ApplyDamageForBody(Random.Range(3000, 6000), lastBody);
						}
						else if(lastBody.GetComponent<CarBodyDelegate>() != null)
						{
							CarBodyDelegate cbd = lastBody.GetComponent<CarBodyDelegate>();
							cbd.Delegate.Crash(0f,false);
						}
					}
				}
			}
		}
	}

	public ReactiveProperty<float> GetCooldown()
	{
		// This power-up exposes no cooldown property.
		return null;
	}

	public string GetName()
	{
		return "blow";
	}
}
