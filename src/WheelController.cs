/*
 * Adds wheel effects every fixed step. It sets brake torque on ground whose physics material
 * combines friction by Maximum. It also starts, moves or ends a skid mark and smoke while the
 * wheel slips on asphalt near ground level. OnSpawned and OnDespawned switch it on and off, and if
 * the last ground hit has gone inactive it asks the car hierarchy to despawn.
 */
using UnityEngine;

[RequireComponent(typeof(WheelCollider))]
public class WheelController : MonoBehaviour 
{
	WheelCollider mWheelCollider = null;
	
	Rigidbody mAttachedBody = null;
	
	Collider mLastHit = null;
	
	public Transform wheelMesh;

	bool mEnabled = true;
	
	static readonly float ksSlipLimit = 0.3f;

	static readonly float ksSkidTrailOffset = 0.25f;

	static readonly float ksMaxSkidHeight = 0.1f;

	bool mSkidding = false;

	SkidTrail mSkidTrail = null;
	SkidParticles mSkidParticles = null;

	void Awake()
	{
		mWheelCollider = GetComponent<WheelCollider>();

		// On legacy devices the component starts disabled, so none of these effects run.
		if(GameSession.IsLegacyDevice())
			enabled = false;
	}

	void OnEnable()
	{
		if(mWheelCollider != null)
			mAttachedBody = mWheelCollider.attachedRigidbody;
	}
	
	void FixedUpdate() 
	{
		if(!mEnabled)
			return;

		// Skips bodies that are kinematic or not yet attached, and runs only while an Autobahn
		// instance exists; a running skid ends there.
		if(mWheelCollider == null || !mWheelCollider.enabled || mAttachedBody == null || mAttachedBody.isKinematic || Autobahn.Instance == null)
		{
			EndSkidTrail();
			return;
		}
		
		// Ground that was deactivated under the wheel sends DespawnCar up the hierarchy, and no
		// receiver is required.
		if(mLastHit != null && !mLastHit.gameObject.activeInHierarchy)
		{
			SendMessageUpwards("DespawnCar", SendMessageOptions.DontRequireReceiver);
			return;
		}

		WheelHit hit = new WheelHit();
		
		mWheelCollider.GetGroundHit(out hit);
		
		mLastHit = hit.collider;
		
		if(hit.collider != null && hit.collider.sharedMaterial != null && hit.collider.sharedMaterial.frictionCombine == PhysicMaterialCombine.Maximum)
		{	
			// Brake torque scales with body mass: mass 1200 with static friction 0.5 gives 600.
			mWheelCollider.brakeTorque = mAttachedBody.mass * hit.collider.sharedMaterial.staticFriction;
		}
		else
		{
			mWheelCollider.brakeTorque = 0;
		}
		
		// A skid needs contact at or below world height 0.1 on asphalt, with forward or sideways
		// slip of at least 0.3.
		if(	hit.point.y	<= ksMaxSkidHeight
		&&	hit.collider != null
		&&	hit.collider.sharedMaterial == Autobahn.Instance.asphaltMaterial
		&&	(	Mathf.Abs(hit.forwardSlip) 	>= ksSlipLimit 
		 	||	Mathf.Abs(hit.sidewaysSlip) >= ksSlipLimit
			)
		)
		{		
			UpdateSkidTrail(hit.point);
		}
		else
		{			
			EndSkidTrail();
		}
	}

	void OnSpawned()
	{
		mEnabled = true;
		
		mLastHit = null;
	}

	void OnDespawned()
	{
		mEnabled = false;
		
		EndSkidTrail();
	}
	
	void UpdateSkidTrail(Vector3 pos)
	{
		Vector3 wheelPos = transform.TransformPoint(Vector3.up * mWheelCollider.radius);

		// The first qualifying step starts the trail and smoke; later steps only move them until
		// EndSkidTrail stops and clears both.
		if(mSkidding)
		{
			if(mSkidTrail != null)
				mSkidTrail.MoveTo(pos);
			
			if(mSkidParticles != null)
				mSkidParticles.MoveTo(wheelPos, mAttachedBody.rotation);
		}
		else
		{
			mSkidding = true;
			
			mSkidTrail = CarEffectsManager.StartTrail(pos);
			
			mSkidParticles = CarEffectsManager.StartSmoke(wheelPos, mAttachedBody.rotation);
		}
	}
	
	void EndSkidTrail()
	{
		if(!mSkidding)
			return;

		if(mSkidTrail != null)
		{
			mSkidTrail.StopTrail();
			
			mSkidTrail = null;
		}
		
		if(mSkidParticles != null)
		{
			mSkidParticles.StopParticles();
			
			mSkidParticles = null;
		}
		
		mSkidding = false;
	}
}
