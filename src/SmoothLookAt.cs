/*
 * Each LateUpdate, eases this object toward targetPos and turns it toward target, both
 * interpolated by deltaTime times damping. Position only moves once targetPos has been assigned,
 * and rotation only while a target exists and smooth is on.
 */
using UnityEngine;


[AddComponentMenu("Camera-Control/Smooth Look At CS")]
public class SmoothLookAt : MonoBehaviour {
	public Transform target;
	public float damping = 6.0f;
	public bool smooth = true;
	public float minDistance = 10.0f;
	public string property = string.Empty;	

	public bool targetSet { get { return targetPosSet; }}

	private Vector3 mTargetPos;
	public Vector3 targetPos
	{
		get { return mTargetPos; }
		set
		{
			mTargetPos = value;
			targetPosSet = true;
		}
	}
	public bool targetPosSet;

	private Color color;
	
	private Transform _myTransform;
	void Awake () {
		_myTransform = transform;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	void LateUpdate () {
		
		if (targetPosSet)
		{
			// This moves a fraction of the remaining distance each frame. At 60 fps with damping 6
			// that fraction is 6 × 0.0167 ≈ 0.1, so about a tenth of the gap closes per frame.
			_myTransform.position = Vector3.Lerp (_myTransform.position, targetPos, Time.deltaTime * damping);
		}

		if (target && smooth) {			
			//rotate
			Quaternion rotation = Quaternion.LookRotation(target.position - _myTransform.position);
			_myTransform.rotation = Quaternion.Slerp(_myTransform.rotation, rotation, Time.deltaTime * damping);

		}
	}
}
