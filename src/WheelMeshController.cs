/*
 * Keeps a visual wheel at its WheelCollider's world pose each Update, or turns it from a road
 * position when set by script. It can also swap in another wheel mesh scaled to the original
 * radius. When the wheel is detachable, CreateMeshCollider adds a trigger collider whose
 * WheelMeshTrigger forwards contacts here. The first contact then detaches the wheel into its own
 * rigidbody, hinged to the car by a breakable joint.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class WheelMeshController : MonoBehaviour
{
	[SerializeField]
	bool m_Detachable = false;
	
	/// <summary>
	/// Captured on the first Update while still attached, and restored in OnDisable together with
	/// identity rotation.
	/// </summary>
	bool			mInitialPosSet = false;
	Vector3			mInitialPos;

	bool			mDetached = false;
	
	GameObject		mWheelMesh = null;
	
	Transform		mTransform = null;
	
	public WheelCollider wheelCollider;

	public readonly static float ksBreakForce = 20000.0f;
	public readonly static float ksBreakTorque = Mathf.Infinity;

	float mRotation = 0.0f;

	public float rotation
	{
		get { return mRotation; }
		set { mRotation = value; }
	}

	public bool isDetached { get { return mDetached; } }

	void Awake()
	{
		mTransform = transform;
		
		mTransform.localRotation = Quaternion.identity;
	}
	
	void OnDisable()
	{
		if(mTransform.parent == null)
			return;
			
		if(mInitialPosSet)
			mTransform.localPosition = mInitialPos;
		
		mTransform.localRotation = Quaternion.identity;
	}
	
	public void ApplyCustomRotation()
	{
		mTransform.localRotation = Quaternion.Euler(mRotation * Mathf.Rad2Deg, 0, 0);
	}

	public void SetRotationUsingBahnPosition(float bahnPos)
	{
		if(wheelCollider == null)
			return;

		float radius = wheelCollider.radius;

		// The angle in radians is distance over radius: 3 along the road with radius 0.3 gives 10
		// rad, turned about x.
		rotation = bahnPos / radius;
		ApplyCustomRotation();
	}
	
	void Update()
	{
		if(mDetached)
			return;
			
		if(!mInitialPosSet)
		{
			mInitialPos = mTransform.localPosition;
	    	mInitialPosSet = true;
		}
		
		if(wheelCollider == null || wheelCollider.attachedRigidbody == null || wheelCollider.attachedRigidbody.isKinematic)
			return;
			
		Vector3 position;
	    Quaternion rotation;
	    wheelCollider.GetWorldPose(out position, out rotation);
	    
	    mTransform.position = position;
		mTransform.rotation = rotation;
	}
	
	public void ReplaceWheelMesh(WheelMesh newWheelMesh)
	{
		GetComponent<MeshRenderer>().enabled = false;
			
		if(mWheelMesh != null)
		{
			Object.Destroy(mWheelMesh);
			mWheelMesh = null;
		}
		
		WheelMesh wheelMesh = Object.Instantiate(newWheelMesh);
		mWheelMesh = wheelMesh.gameObject;
		wheelMesh.transform.SetParent(transform, false);
		
		// The scale comes from the top of each mesh's bounds: an original top of 0.35 and a new
		// top of 0.5 give a scale of 0.7.
		float originalRadius = GetComponent<MeshFilter>().sharedMesh.bounds.max.y;
		float newRadius = newWheelMesh.GetComponent<MeshFilter>().sharedMesh.bounds.max.y;
		
		// Positive local x counts as the left side, and the new mesh is turned 180° about y there.
		bool isLeftWheel = transform.localPosition.x > 0;
		
		if(isLeftWheel)
			wheelMesh.transform.localRotation = Quaternion.Euler(0, 180, 0);
			
		float scale = originalRadius/newRadius;
		
		wheelMesh.transform.localScale = new Vector3(scale, scale, scale);
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if(!m_Detachable || mDetached)
			return;
			
		MeshCollider collider = mWheelMesh.GetComponent<MeshCollider>();
			
		if(wheelCollider == null || wheelCollider.attachedRigidbody == null)
			return;
			
		Vector3 velocity = wheelCollider.attachedRigidbody.velocity;
		// Road speed from rpm: 600 rpm at radius 0.3 gives 600·2π·0.3/60 ≈ 18.85 per second.
		DetachFromCar(velocity, wheelCollider.rpm * 2 * Mathf.PI * wheelCollider.radius / 60);
	}
	
	public void DetachFromCar(Vector3 velocity, float roadSpeed)
	{
		if(mDetached || !m_Detachable)
			return;
			
		if(mWheelMesh == null || wheelCollider == null)
			return;

		// Flagged first so repeat calls return; unparenting and disabling stop Update from pulling
		// the mesh back to the collider pose.
		mDetached = true;
		
		transform.parent = null;
		
		enabled = false;
		
		Rigidbody attachedBody = wheelCollider.attachedRigidbody;
		
		wheelCollider.enabled = false;
				
		MeshCollider collider = mWheelMesh.GetComponent<MeshCollider>();
		
		// Relies on CreateMeshCollider having added this collider; it is turned solid so the loose
		// wheel collides.
		collider.sharedMesh = mWheelMesh.GetComponent<MeshFilter>().sharedMesh;
		collider.convex = true;
		
		collider.isTrigger = false;
		
		float wheelRadius = wheelCollider.radius;
				
		float avgWheelRotation = roadSpeed / wheelRadius;
		
		Rigidbody body = gameObject.AddComponent<Rigidbody>();
			
		body.velocity = velocity;
		body.mass = wheelCollider.mass;
		body.interpolation = RigidbodyInterpolation.Interpolate;
		
		HingeJoint joint = gameObject.AddComponent<HingeJoint>();
		
		// Hinges about local x to the car's body; the joint breaks when force exceeds 20000, and
		// torque never breaks it.
		joint.connectedBody = attachedBody;
		joint.anchor = Vector3.zero;
		joint.axis = new Vector3(1, 0, 0);
		joint.breakForce = ksBreakForce;		
		joint.breakTorque = ksBreakTorque;
	}

	public void MakeDetachable()
	{
		if(m_Detachable)	return;

		m_Detachable = true;
	}

	public void CreateMeshCollider()
	{
		if(!m_Detachable)	return;
		
		if(mWheelMesh == null || mWheelMesh.GetComponent<MeshCollider>() != null)
			return;

		MeshCollider collider = mWheelMesh.AddComponent<MeshCollider>();
        collider.sharedMesh = mWheelMesh.GetComponent<MeshFilter>().sharedMesh;
        collider.convex = true;
        collider.isTrigger = true;

		WheelMeshTrigger trigger = mWheelMesh.AddComponent<WheelMeshTrigger>();
		trigger.wmc = this;
	}
}

/// <summary>
/// Sits on the replacement mesh object and forwards its trigger contacts to the owning controller.
/// </summary>
public class WheelMeshTrigger : MonoBehaviour
{
	public WheelMeshController wmc;

	public void OnTriggerEnter(Collider other)
	{
		if(wmc != null)
		{
			wmc.OnTriggerEnter(other);
		}
	}
}
