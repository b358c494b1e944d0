using UnityEngine;

// handles mesh for a skid trail.
// anchor point of this is back left / right wheel

[RequireComponent(typeof(TrailRenderer))]
public class SkidTrail : IPoolable {
	
	const float ksTrailPosY = 0.25f;
	
	const float ksMinTrailLength = 0.5f;		// minimum length of a trail segment

	private TrailRenderer mTrailRenderer;
	
	private bool mRendererActive;
	private bool mStopped;
	private float mRenderTime;		// elapsed time since rendering began.
	private float mInactiveTime;	// elapsed time after rendering stopped.
	

	// don't actually start rendering till we've moved ksMinTrailLength
	// don't rely on transform.position because the trail gets left behind
	// some time when we exceed a max FPS
	private Vector3 mStartPos;		
	
	////////////////////////////////////////////////////////////////////////////////
	/// Main public interface

	private void Awake()
	{
		mTrailRenderer = GetComponent<TrailRenderer>();
	}
	
	/// <summary>
	/// Initial parameters of the trail
	/// </summary>
	public void _StartTrail(Vector3 pos)
	{
		if (mActive)
		{
			return;
		}
		
		// Every point is flattened to a fixed height just above the road.
		pos.y = ksTrailPosY;		
		mActive = true;
		mStopped = false;
		mStartPos = pos;
		mLastPos = pos;
		mRenderTime = 0.0f;
		mInactiveTime = 0.0f;
	}
	
	private Vector3 mLastPos;
	
	/// <summary>
	/// Update the point where the tire touches the road surface
	/// </summary>
	/// <param name='pos'>The new position relative to the trail parent</param>
	public void MoveTo(Vector3 pos)
	{
		pos.y = ksTrailPosY;
		mLastPos = pos;
	}
	
	/// <summary>
	/// Stop updating and allow the trail to end
	/// </summary>
	public void StopTrail()
	{
		mStopped = true;
	}

	public override bool DoUpdate()
	{
		if (!mActive)
		{
			return false;
		}
		
		if (!mRendererActive)
		{
			if (!mStopped)
			{
				// Drawing starts only once the wheel has moved 0.5 units, compared squared to skip
				// a square root.
				if ((mLastPos - mStartPos).sqrMagnitude >= (ksMinTrailLength * ksMinTrailLength))
				{
					mRendererActive = true;
					// Starts at mStartPos so the trail renderer's first point is the skid start,
					// not where the object was left.
					transform.localPosition = mStartPos;
					gameObject.SetActive(true);
				}	
			}
			else
			{
				// Stopped before reaching minimum length, so it is freed without ever drawing.
				mActive = false;
			}
		}
		else if (!mStopped)
		{
			mRenderTime += Time.deltaTime;
			transform.localPosition = mLastPos;
		}
		else
		{
			mInactiveTime += Time.deltaTime;
			// Waits for the renderer's own fade time so the trail tail vanishes before reuse.
			if (mInactiveTime > mTrailRenderer.time)
			{
				gameObject.SetActive(false);
				mRendererActive = false;
				mActive = false;
			}
		}
		return mActive;
	}
}
