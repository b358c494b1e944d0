/*
 * Simulates water volumes that push back on rigidbodies. Each surface registers in a static list
 * so IsBelowSurface can query every instance. Each surface also tracks the colliders of
 * rigidbodies entering its trigger, grouped so all entries for one body sit next to each other.
 * OnTriggerEnter records a collider and, for a body's first collider, damps its motion and plays
 * splash effects. FixedUpdate then walks the list body by body, and UpdateBody estimates submerged
 * volume, manages ripples and applies drag. With controlledByParts set, ActivateByPart must be
 * called before each LateUpdate, or LateUpdate reparents and hides the surface.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterSurface : MonoBehaviour
{
	float			mWaterLevel;
	bool			mActivated = false;
	bool			mActivatedByPart = false;
	Transform		mOriginalParent = null;
	Vector3			mOriginalLocalPos;
	Quaternion		mOriginalLocalRot;
	BoxCollider		mCollider = null;
	/// <summary>
	/// Kept grouped by body, because FixedUpdate processes each body as one contiguous run of
	/// entries.
	/// </summary>
	List<ColliderItem>	mColliders = new List<ColliderItem>();

	float waterDamageFact = 10f;

	public bool controlledByParts = true;

	static List<WaterSurface> msSurfaces = new List<WaterSurface>();

	static readonly float ksMaxAxisFactForSurfaceEstimate		= 1.5f;
	/// <summary>
	/// Ripples need the x/z bounds ratio between 1/1.5 (about 0.667) and 1.5.
	/// </summary>
	static readonly float ksMaxInvAxisFactForSurfaceEstimate	= 1f / ksMaxAxisFactForSurfaceEstimate;
	
	static readonly float ksParticleOffset = 0.05f;

	static readonly float ksBigSplashSoundThreshold = 5f;
	
	static readonly float ksRippleLinearVelThreshold = 0.0f;
	static readonly float ksRippleAngularVelThreshold = 0.0f;

	void Awake()
	{
		mCollider = GetComponent<BoxCollider>();
		
		msSurfaces.Add(this);
	}
	
	void OnDestroy()
	{
		msSurfaces.Remove(this);
	}
	
	void Start()
	{
		// The water level is read once from the world y here and is not updated by later moves.
		mWaterLevel = transform.position.y;
	}
	
	public void ActivateByPart(WaterPart part)
	{
		if(!controlledByParts)
			return;
	
		mActivatedByPart = true;

		Transform transform = base.transform;
		
		// The original parent and local pose are captured only on the first activation, so
		// LateUpdate can return the surface to that parent.
		if(mOriginalParent == null)
		{
			mOriginalParent = transform.parent;
			mOriginalLocalPos = transform.localPosition;
			mOriginalLocalRot = transform.localRotation;
		}
		
		if(!mActivated)
		{
			// Climbs from the part's parent to the first ancestor tagged TerrainPart.RootTag; if
			// none is found, the surface is activated without being reparented.
			Transform tileRoot = part.transform.parent;
			
			while(tileRoot != null && !tileRoot.CompareTag(TerrainPart.RootTag))
				tileRoot = tileRoot.parent;
		
			if(tileRoot != null && transform.parent != tileRoot)
			{
				transform.parent = tileRoot;
				transform.localPosition = mOriginalLocalPos;
				transform.localRotation = mOriginalLocalRot;
			}
			
			base.gameObject.SetActive(true);
			
			mActivated = true;
		}
	}
	
	bool _IsBelowSurface(Vector3 point, out float depth)
	{
		// Depth is positive below the level; a point above it fails before the bounds test, as do
		// inactive or collider-less surfaces.
		depth = mWaterLevel - point.y;
		
		if(!mActivated || mCollider == null || depth < 0f)
			return false;
		
		return mCollider.bounds.Contains(point);
	}
	
	public static bool IsBelowSurface(Vector3 point, out float depth)
	{
		// Returns on the first surface that contains the point; when none does, depth comes back
		// as -1.
		for(int i = 0, iEnd = msSurfaces.Count; i < iEnd; ++i)
		{
			if(msSurfaces[i]._IsBelowSurface(point, out depth))
				return true;
		}
		
		depth = -1f;
	
		return false;
	}

	class BodyWaterData
	{
		public bool wasUnderwater = false;
	}

	struct ColliderItem
	{
		public Rigidbody body;
		public Collider collider;
		public ParticleEmitter rippleEffect;
		public BodyWaterData data;
		
		public ColliderItem(Rigidbody body, Collider collider, BodyWaterData data)
		{
			this.body = body;
			this.collider = collider;
			rippleEffect = null;
			this.data = data;
		}
	}

	void OnTriggerEnter(Collider other) 
	{
		if(other.isTrigger || other is WheelCollider)
			return;
		
		Rigidbody body = other.attachedRigidbody;
		
		int idx;
		bool sawBody = false;
		BodyWaterData data = null;
		
		int colCount = mColliders.Count;
		
		// An exact collider match returns at once; entries of the same body hand over their shared
		// data; the first entry after that body's run stops the scan. Example: [A1,A2,B1] plus A3
		// breaks at index 2 and yields [A1,A2,A3,B1].
		for(idx = 0; idx < colCount; ++idx)
		{
			ColliderItem item = mColliders[idx];
			
			if(item.collider == other)
			{
				sawBody = true;
				return;
			}
			else if(mColliders[idx].body == body)
			{
				if(!sawBody) 
				{
					sawBody = true;
					data = mColliders[idx].data;
				}
			}
			else if(sawBody)
				break;
		}
			
		// All colliders of one body share a single BodyWaterData, so the underwater flag is kept
		// per body.
		if(data == null)
			data = new BodyWaterData();

		mColliders.Insert(idx, new ColliderItem(body, other, data));

		// Impact effects run only when a body's first collider enters this surface.
		if(!sawBody)
		{	
			Car car = Car.GetCar(body);
			
			if(car != null)
			{
				// Damage grows with speed: a speed of 4 gives 4 × 10 = 40.
				car.ApplySimpleDamage(body.velocity.magnitude * waterDamageFact, body);
				car.setInWater();
			}

			// The change of -0.75 × velocity keeps a quarter of the vertical speed (falling at -8
			// becomes -2) and leaves horizontal speed unchanged; angular velocity is cut to a
			// quarter the same way.
			Vector3 vel = body.velocity * -0.75f;
			vel.x = vel.z = 0;

			body.AddForce(vel,
				ForceMode.VelocityChange);
			
			Vector3 ang = body.angularVelocity * -0.75f;
			body.AddTorque(ang, 
				ForceMode.VelocityChange);

			if(WaterController.active != null)
			{
				Vector3 pos = other.bounds.center;
				
				pos.y = mWaterLevel;
				
				if(WaterController.active.splashEffect != null) {
					Instantiate(WaterController.active.splashEffect, pos, Quaternion.identity);
				}

				float sqVel = body.velocity.sqrMagnitude;

				if(!other.CompareTag(Tags.Decor))
				{	
					// The squared speed is compared against 5² = 25, so speeds above 5 play the
					// big splash; Decor-tagged colliders play no sound.
					if(sqVel > ksBigSplashSoundThreshold * ksBigSplashSoundThreshold)
						AudioController.Play(WaterController.active.splashAudioId, pos);
					else
						AudioController.Play(WaterController.active.splashSmallAudioId, pos);
				}
			}
		}
	}

	void FixedUpdate() 
	{
		Rigidbody runBody = null;
		
		int start = 0, i, iEnd, colCount = mColliders.Count;
		
		// The loop runs one step past the end (i == iEnd) so the last body's run is flushed. For
		// [A,A,B], A's run 0..1 is updated at i=2 and B's run 2..2 at i=3.
		for(i = 0, iEnd = colCount; i <= iEnd; ++i)
		{
			if(i == iEnd || mColliders[i].body != runBody)
			{
				// we've reached another body, so lets update the previous one or cleanup...

				if(runBody != null)
				{	
					// we've reached another body, so enclosure for previous body is over. process the previous one.
					
					if(!UpdateBody(runBody, start, i - 1))
					{
						// A body fully out of the water is dropped with all its entries, the loop
						// bounds shrink to match, and i steps back to where the next body now starts.
						mColliders.RemoveRange(start, i - start);
						iEnd = colCount = mColliders.Count;
						i = start;
					}
				}
				
				// After a removal, i may equal the new count, so no further run is started.
				if(i < colCount)
				{
					// start a new enclosure for the collider, but prepare to update the prevous one first...
					
					start = i;
					runBody = mColliders[i].body;
				}
			}
		}
	}

	void LateUpdate()
	{
		// Set first so surfaces not controlled by parts stay active; the part flag is cleared at
		// the end, so each frame needs a fresh ActivateByPart call.
		mActivated = true;

		if(controlledByParts && !mActivatedByPart)
		{
			if(mOriginalParent != null)
				transform.parent = mOriginalParent;

			gameObject.SetActive(false);
			
			mActivated = false;
		}

		mActivatedByPart = false;
	}

	/// <summary>
	/// Handles entries startIdx..endIdx of one body. It returns false only when the bounds of every
	/// collider are above the water level, which makes FixedUpdate drop the body.
	/// </summary>
	bool UpdateBody(Rigidbody body, int startIdx, int endIdx)
	{
		float totalVolume = 0, underWaterVolume = 0;
		bool allBelow = true, allInAir = true;
		
		bool sleeping = body.IsSleeping();

		float linearSqVel 	= body.velocity.sqrMagnitude;
		float angularSqVel 	= body.angularVelocity.sqrMagnitude;
		
		bool pieceNotMoving = 	linearSqVel 	< ksRippleLinearVelThreshold 	* ksRippleLinearVelThreshold 
						&&	angularSqVel 	< ksRippleAngularVelThreshold 	* ksRippleAngularVelThreshold;
		
		for(int i = startIdx; i <= endIdx; ++i)
		{
			ColliderItem item = mColliders[i];
			Collider collider = item.collider;
			
			Bounds colliderBounds = collider.bounds;

			Vector3 colliderSize = colliderBounds.size;
			// Volume is that of the axis-aligned world bounds box, not of the collider shape.
			float colliderVolume = colliderSize.x * colliderSize.y * colliderSize.z;
			
			totalVolume += colliderVolume;

			if(colliderBounds.max.y > mWaterLevel)
				allBelow = false;

	 		if(colliderBounds.min.y < mWaterLevel) 
				allInAir = false;
			
			if(colliderBounds.max.y < mWaterLevel)
			{
				underWaterVolume += colliderVolume;
			}
			else if(colliderBounds.min.y < mWaterLevel)
			{
				float intersectionHeight = mWaterLevel - colliderBounds.min.y;
				
				// A partly submerged box counts by height: height 2 with its bottom 0.5 under the
				// level adds a quarter of its volume.
				underWaterVolume += colliderVolume * intersectionHeight / colliderSize.y;
			}

			float axisRelation 	= colliderSize.x / colliderSize.z;
			
			bool invalidRatio = axisRelation < ksMaxInvAxisFactForSurfaceEstimate
							 || axisRelation > ksMaxAxisFactForSurfaceEstimate;
			
			// Because ColliderItem is a struct, the changed copy must be written back into the
			// list for the ripple change to persist.
			if(colliderBounds.max.y < mWaterLevel || invalidRatio || pieceNotMoving) 
			{
				if(item.rippleEffect)
				{
					item.rippleEffect.emit = false;
					item.rippleEffect = null;
					
					mColliders[i] = item;
				}
			}
			else if(collider.bounds.min.y < mWaterLevel)
			{
				// create ripple
				{
					float intersectionHeight = mWaterLevel - colliderBounds.min.y;
					
					// Offsets the bounds minimum along the diagonal by the submerged fraction,
					// then pins y just above the water. Example: min (0,0,0), size (2,2,2) and 0.5
					// submerged give (0.5,0.5,0.5), then y becomes level + 0.05.
					Vector3 rippleSource = colliderBounds.min + colliderSize * (intersectionHeight / colliderSize.y);
					
					rippleSource.y = mWaterLevel + ksParticleOffset;
					
					if(item.rippleEffect == null && WaterController.active != null)
					{
						item.rippleEffect = WaterController.active.AddRipple();
						
						mColliders[i] = item;
					}
					
					if(item.rippleEffect != null)
						item.rippleEffect.transform.position = rippleSource;
				}
			}
		}

		Car car = Car.GetCar(body);

		if(allBelow)
		{	
			ColliderItem item = mColliders[startIdx];
			
			if(!item.data.wasUnderwater)
			{	
				if(car != null)
				{
					car.setUnderwater();
				}

				Vector3 waterPos = body.transform.position;
				
				waterPos.y = mWaterLevel;
				
				if(WaterController.active != null)
				{
					AudioController.Play(WaterController.active.bubbleAudioId, waterPos);
					
					WaterController.active.EmmitRipple(waterPos);
				}
				
				item = mColliders[startIdx];
				// Set through the shared BodyWaterData reference, so the flag sticks without
				// writing the struct back, and the underwater event fires once per body.
				item.data.wasUnderwater = true;
			}
		}

		// Sleeping bodies keep their entries but get no underwater fraction or drag.
		if(sleeping)
			return true;

		
		if(car != null)
		{
			car.SetUnderwaterFact(underWaterVolume / totalVolume, body);
		}
		
		if(allInAir)
			return false;
		
		float dragCoefficient 		= 5f;
		float angularDragCoefficient 	= 5f;

		// Drag opposes motion in proportion to velocity and mass: mass 1000 moving at 2 gives a
		// force of -10000.
		Vector3 dragForce 		= body.velocity * (-dragCoefficient * body.mass);
		Vector3 dragTorque 	= body.angularVelocity * (-angularDragCoefficient * body.mass);

		body.AddTorque(dragTorque);

		// A fully submerged body takes the whole drag at its centre of mass. A partly submerged
		// one gets drag at each dipping collider's centre, weighted by that collider's submerged
		// share of the total volume.
		if(allBelow) 
		{
			body.AddForce(dragForce);
		}
		else if(totalVolume > 0)
		{
			for(int i = startIdx; i <= endIdx; ++i)
			{
				Collider collider = mColliders[i].collider;

				Bounds colBounds = collider.bounds;
				
				Vector3 testPos = colBounds.center;
				
				testPos.y = colBounds.min.y;

				if(testPos.y < mWaterLevel) 
				{
					Vector3 colliderSize = colBounds.size;
					
					float surfaceArea = colliderSize.x * colliderSize.z;
					
					// Capped at the collider height, so a fully submerged collider counts its
					// whole height.
					float intersectionHeight = Mathf.Min(mWaterLevel - testPos.y, colliderSize.y);
					
					float intersectionVolume = intersectionHeight * surfaceArea;

					float fact = intersectionVolume / totalVolume;

					body.AddForceAtPosition(dragForce * fact, colBounds.center);
				}
			}
		}

		return true;
	}
}
