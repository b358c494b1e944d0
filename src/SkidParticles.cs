using UnityEngine;

// handles particle system for one skid trail.

[RequireComponent(typeof(ParticleSystem))]
public class SkidParticles : IPoolable {
	private ParticleSystem mParticleSystem;
	private bool mEmitting;
	
	private Vector3 mPos;
	private Quaternion mRot;
	
	private Vector3 mLastPos;
	private Quaternion mLastRot;
	private float mLastTime;

	const float ksSmokeParticleDistance = 2.5f;
	const float ksSmokeParticleDistanceSq = ksSmokeParticleDistance * ksSmokeParticleDistance;
	const float ksMinSpeed = 25.0f;
	
	////////////////////////////////////////////////////////////////////////////////
	/// Main public interface

	private void Awake()
	{
		mParticleSystem = GetComponent<ParticleSystem>();
		// Stays stopped until DoUpdate emits particles one at a time.
		mParticleSystem.Stop();
	}
	
	/// <summary>
	/// Initial parameters of the trail
	/// </summary>
	public void _Start(Vector3 pos, Quaternion rot)
	{
		// Ignored while already active, so a running trail cannot be restarted mid way.
		if (mActive)
		{
			return;
		}

		mActive = true;
		mEmitting = true;
		mLastPos = pos;
		mLastRot = rot;
		mLastTime = Time.time;
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Update the point where the tire touches the road surface
	/// </summary>
	/// <param name='pos'>The new position relative to the trail parent</param>
	/// <param name='rot'>The new rotation relative to the trail parent</param>
	public void MoveTo(Vector3 pos, Quaternion rot)
	{
		if (!mEmitting)
		{
			return;
		}
		
		// Only stored here; DoUpdate applies them when the pool updates.
		mPos = pos; // We cache these values in the update method so we don't miss frames due to update order issues.
		mRot = rot;
		
	}
	
	/// <summary>
	/// Stop updating and allow the trail to end
	/// </summary>
	public void StopParticles()
	{
		if (!mEmitting)
		{
			return;
		}
		
		mEmitting = false;
	}

	public override bool DoUpdate()
	{
		if (mActive)
		{
			if (!mEmitting)
			{
				// Returning false on stop hands the object back to the pool, while Update hides it
				// once the last particles fade.
				mActive = false;
			}
			else
			{
				Vector3 delta = mPos - mLastPos;
				// Emits at most one particle per 2.5 units moved, and only faster than 25 units
				// per second.
				if (delta.sqrMagnitude > ksSmokeParticleDistanceSq)
				{
					transform.localPosition = mPos;
					transform.localRotation = mRot;

                    // Skips emitting when no time has passed, so speed never divides by zero.
                    if (Time.time > mLastTime) {
					    if ((mPos - mLastPos).magnitude / (Time.time - mLastTime) > ksMinSpeed) {
						    mParticleSystem.Emit (1);
					    }
                    }

					mLastPos = mPos;
					mLastRot = mRot;
					mLastTime = Time.time;
				}

			}
		}
		return mActive;
	}

	private void Update()
	{
		if (!mEmitting)
		{
			// Once stopped (DoUpdate may already have handed it back to the pool), the GameObject
			// stays visible until emitted particles finish their lifetime.
			if (!mParticleSystem.IsAlive()) {
				gameObject.SetActive (false);
			}
		}
	}
}
