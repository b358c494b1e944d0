using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using UniRx;

/// <summary>
/// Every vehicle on the Autobahn, the player's and the traffic. A car drives in a lane at a road
/// ("bahn") position and is placed through the geometry of the road part under it; DoUpdate is called
/// by Autobahn for the traffic and by PlayerCar for the player. Until it crashes it moves only by
/// code. Crash turns it into free bodies that keep their velocity, slide on the road and slow down;
/// nothing else moves them, since no physics engine runs.
/// </summary>
public class Car : MonoBehaviour
{
	/// <summary>
	/// Tuning of a player's car, read by PlayerCar.
	/// </summary>
	[System.Serializable]
	public class CarInfo
	{
		public float speedGainPerMinute = 10.0f;
		public float maxSpeed = 80.0f;
		/// <summary>
		/// Growth of the damage multiplier per metre driven.
		/// </summary>
		public float damageMultiplicatorPosFact = 0.0005f;
	}

	/// <summary>
	/// What the car's rigidbody gets when the car is put on the road; it keeps them as a free body.
	/// </summary>
	[System.Serializable]
	public class BodyProperties
	{
		public float mass = 1200.0f;
		public float drag = 0.1f;
		public float angularDrag = 0.5f;
	}

	// Layers of the body colliders: kinematic while driving, default once free. Colliders on the
	// wheel platform layer keep their layer.
	public const int DefaultLayer = 0;
	public const int KinematicLayer = 8;
	public const int WheelPlatformLayer = 10;

	private static readonly float ksLaneChangeTime = 0.3f;
	private static readonly float ksLaneChangeYaw = 8.0f;
	private static readonly float ksLaneChangeSteer = 15.0f;
	private static readonly float ksSpinTime = 1.0f;
	private static readonly float ksJumpHeight = 2.5f;
	private static readonly float ksBrakeDeceleration = 15.0f;
	/// <summary>
	/// Damage of an impact per squared metre per second of speed difference and kilogram: 1200 kg
	/// hit at 20 m/s is 400 * 1200 * 0.05 = 24000.
	/// </summary>
	private static readonly float ksCrashDamageFact = 0.05f;
	private static readonly float ksRestitution = 0.3f;
	/// <summary>
	/// Cars whose centres are closer sideways than this touch.
	/// </summary>
	private static readonly float ksCarWidth = 2.0f;
	/// <summary>
	/// A crash counts as going on while the wreck is at least this fast (as in PlayerCar).
	/// </summary>
	private static readonly float ksRestVelocity = 2.0f;
	private static readonly float ksGravity = 9.81f;
	private static readonly float ksBrakedFriction = 7.0f;
	private static readonly float ksRollingFriction = 2.5f;
	private static readonly float ksGroundAngularDrag = 1.5f;
	private static readonly float ksWaterDrag = 3.0f;
	/// <summary>
	/// A wreck in water sinks this far below where it went in.
	/// </summary>
	private static readonly float ksWaterDepth = 3.0f;
	/// <summary>
	/// A rolling wreck turns by up to ksSteerAngle degrees per unit of SteerTo, at ksSteerRate
	/// degrees per second per unit.
	/// </summary>
	private static readonly float ksSteerAngle = 30.0f;
	private static readonly float ksSteerRate = 25.0f;
	private static readonly float ksCameraFollowRate = 3.0f;
	/// <summary>
	/// A replaced power-up is destroyed this much later, so that what it started (the hijack's body
	/// restart, speed restore and trailer tag) can finish.
	/// </summary>
	private static readonly float ksPowerUpRemoveDelay = 2.0f;

	public float length = 4.5f;
	public float carSpawnFact = 1.0f;
	public Quaternion modelRotation = Quaternion.identity;
	public Quaternion modelRotationReversed = Quaternion.Euler(0.0f, 180.0f, 0.0f);

	/// <summary>
	/// carType is the kind shown in the hit list; actualCarType the model, e.g. "Atilog".
	/// </summary>
	public string carType;
	public string actualCarType;

	public CarInfo carInfo = new CarInfo();
	public BodyProperties bodyProperties = new BodyProperties();

	/// <summary>
	/// The visible car, a child of the car (a mesh assigned later is moved under it).
	/// </summary>
	public Transform meshTransform;
	public Transform shadow;
	public GameObject body;
	public GameObject wheels;
	public WheelMeshController[] wheelMeshes;
	public WheelCollider wheelFrontLeft;
	public WheelCollider wheelFrontRight;
	public WheelCollider wheelBackLeft;
	public WheelCollider wheelBackRight;

	public AudioSource engineAudioSource;
	public AudioSource honkAudioSource;

	/// <summary>
	/// The start speed of a player's car; traffic gets the speed of its lane.
	/// </summary>
	[SerializeField] private float m_Speed = 40.0f;
	/// <summary>
	/// How fast traffic gets back to its lane speed.
	/// </summary>
	[SerializeField] private float m_Acceleration = 8.0f;

	private Autobahn mAutobahn;
	private AutobahnPart mPart;
	private Lane.Entry<Car> mLaneEntry;
	private PlayerCar mPlayerCar;
	private Truck mTruck;
	private Tank mTank;
	private Rigidbody[] mRigidbodies;

	private float mBahnPosition;
	private float mScoredBahnPosition;
	private int mLane;
	private int mChangingLane;
	private float mLaneChangeTime;
	private bool mReversed;
	private float mInitialSpeed;
	private float mRelX;
	private Vector3 mVelocity;
	private Vector3 mActualVelocity;

	private bool mHunted;
	private bool mBrake;
	private bool mSpinning;
	private float mSpinPos;

	private bool mHasCrashed;
	private bool mBraking = true;
	private float mSteer;
	private float mSteerTurned;
	private float mGroundY;
	private float mWaterBottomY;
	private bool mInWater;
	private bool mDrowned;
	private float[] mUnderwaterFacts;
	private bool mCrashedWithPlayer;

	private Vector3 mCameraFollowPos;
	private bool mCameraFollowSet;

	private MonoBehaviour mPowerUp;
	private GameObject mPowerUpHolder;
	private List<Transform> mPowerUpParts = new List<Transform>();

	private ReactiveProperty<float> mBahnPos = new ReactiveProperty<float>(0.0f);
	private ReactiveProperty<float> mScoredBahnPos = new ReactiveProperty<float>(0.0f);
	private ReactiveProperty<bool> mHasCrashedRP = new ReactiveProperty<bool>(false);

	// ========================================
	// Lookups
	// ========================================

	/// <summary>
	/// The car a transform belongs to, through its parents or the delegate of a truck body. A
	/// disabled delegate (a body cut loose) belongs to no car.
	/// </summary>
	public static Car FindCarInParents(Transform t)
	{
		for (; t != null; t = t.parent) {
			var car = t.GetComponent<Car>();
			if (car != null) {
				return car;
			}
			var bodyDelegate = t.GetComponent<CarBodyDelegate>();
			if (bodyDelegate != null) {
				return bodyDelegate.enabled ? bodyDelegate.Delegate : null;
			}
		}
		return null;
	}

	public static Car GetCar(Rigidbody body)
	{
		return body != null ? FindCarInParents(body.transform) : null;
	}

	// ========================================
	// Properties
	// ========================================

	public Autobahn Autobahn { get { return mAutobahn; } }
	public AutobahnPart AutobahnPart { get { return mPart; } }

	public PlayerCar playerCar
	{
		get {
			if (mPlayerCar == null) {
				mPlayerCar = GetComponent<PlayerCar>();
			}
			return mPlayerCar;
		}
	}

	public int Lane { get { return mLane; } }
	/// <summary>
	/// -1 or 1 while moving to the next lane, else 0. Lane changes when the car arrives.
	/// </summary>
	public int ChangingLane { get { return mChangingLane; } }

	public Lane.Entry<Car> LaneEntry
	{
		get { return mLaneEntry; }
		set { mLaneEntry = value; }
	}

	/// <summary>
	/// Metres along the road; traffic in oncoming lanes moves toward lower values.
	/// </summary>
	public float BahnPosition
	{
		get { return mBahnPosition; }
		set {
			mBahnPosition = value;
			mBahnPos.Value = value;
		}
	}

	/// <summary>
	/// The farthest positive position reached before the crash.
	/// </summary>
	public float ScoredBahnPosition { get { return mScoredBahnPosition; } }

	public IObservable<float> BahnPos { get { return mBahnPos; } }
	public IObservable<float> ScoredBahnPos { get { return mScoredBahnPos; } }
	public IObservable<bool> HasCrashedRP { get { return mHasCrashedRP; } }

	/// <summary>
	/// Speed along the travel direction; once crashed, the speed of the wreck.
	/// </summary>
	public float speed
	{
		get { return mHasCrashed ? MainBodyVelocity.magnitude : m_Speed; }
		set { m_Speed = value; }
	}

	public float initialSpeed { get { return mInitialSpeed; } }

	/// <summary>
	/// Speed gained per second: the traffic's way back to lane speed, the player's speed gain.
	/// </summary>
	public float acceleration
	{
		get {
			if (playerCar != null && carInfo != null) {
				return carInfo.speedGainPerMinute / 60.0f;
			}
			return m_Acceleration;
		}
	}

	public bool HasCrashed { get { return mHasCrashed; } }
	public bool tankMode { get { return mTank != null; } }
	/// <summary>
	/// A tank or a jumping car is not crashed by what it hits.
	/// </summary>
	public bool HasShield { get { return tankMode || mSpinning; } }

	/// <summary>
	/// The jump power-up: the car leaps and turns once around its length.
	/// </summary>
	public bool spinning
	{
		get { return mSpinning; }
		set {
			if (value == mSpinning) {
				return;
			}
			mSpinning = value;
			mSpinPos = 0.0f;
		}
	}

	/// <summary>
	/// Degrees of the current spin, 0..360.
	/// </summary>
	public float GetSpinningPos()
	{
		return mSpinPos;
	}

	/// <summary>
	/// Driving velocity along the road; once crashed, the wreck's.
	/// </summary>
	public Vector3 Velocity { get { return mHasCrashed ? MainBodyVelocity : mVelocity; } }

	/// <summary>
	/// Like Velocity, with the sideways part of a lane change.
	/// </summary>
	public Vector3 ActualVelocity { get { return mHasCrashed ? MainBodyVelocity : mActualVelocity; } }

	/// <summary>
	/// The car's own body, or a truck's tractor, trailer and hanger.
	/// </summary>
	public Rigidbody[] Rigidbodies
	{
		get {
			if (mRigidbodies == null) {
				var list = new List<Rigidbody>();
				if (mTruck != null) {
					if (mTruck.tractor != null) list.Add(mTruck.tractor);
					if (mTruck.trailer != null) list.Add(mTruck.trailer);
					if (mTruck.hanger != null) list.Add(mTruck.hanger);
				} else {
					var rb = GetComponent<Rigidbody>();
					if (rb != null) list.Add(rb);
				}
				mRigidbodies = list.ToArray();
			}
			return mRigidbodies;
		}
	}

	private bool IsPlayer { get { return playerCar != null; } }
	private float Direction { get { return mReversed ? -1.0f : 1.0f; } }
	private float Mass
	{
		get {
			var rb = mTruck == null ? GetComponent<Rigidbody>() : null;
			if (rb != null) return rb.mass;
			return bodyProperties != null && bodyProperties.mass > 0.0f ? bodyProperties.mass : 1.0f;
		}
	}

	private Rigidbody MainBody
	{
		get {
			var bodies = Rigidbodies;
			return bodies.Length > 0 ? bodies[0] : null;
		}
	}

	private Vector3 MainBodyVelocity
	{
		get {
			var rb = MainBody;
			return rb != null ? rb.velocity : Vector3.zero;
		}
	}

	/// <summary>
	/// Lane number including the progress of a lane change, e.g. 1.5 halfway from 1 to 2.
	/// </summary>
	private float LanePosition
	{
		get {
			if (mChangingLane == 0) {
				return mLane;
			}
			return mLane + mChangingLane * Mathf.SmoothStep(0.0f, 1.0f, mLaneChangeTime / ksLaneChangeTime);
		}
	}

	/// <summary>
	/// The active player car, which crashes of other cars are reported to.
	/// </summary>
	private PlayerCar ReportTo
	{
		get {
			var p = PlayerCar.active;
			if (p == null && mAutobahn != null && mAutobahn.playerCar != null) {
				p = mAutobahn.playerCar.playerCar;
			}
			return p;
		}
	}

	// ========================================
	// Driving
	// ========================================

	void Awake()
	{
		ResolveComponents();
	}

	private void ResolveComponents()
	{
		mPlayerCar = GetComponent<PlayerCar>();
		mTruck = GetComponent<Truck>();
		mTank = GetComponent<Tank>();
		mRigidbodies = null;
	}

	/// <summary>
	/// Puts the car on the road. Also resets a pooled car from its last life. A player's car has its
	/// body and wheels live at once; traffic drives kinematic until it crashes.
	/// </summary>
	public void Init(Autobahn autobahn, AutobahnPart part, float bahnPos, int lane, float speed, bool reverse)
	{
		ResolveComponents();
		mAutobahn = autobahn;
		mPart = part;
		if (mPart == null && autobahn != null) {
			mPart = autobahn.GetPart(bahnPos);
		}
		mLane = lane;
		mChangingLane = 0;
		mLaneChangeTime = 0.0f;
		mReversed = reverse;
		m_Speed = speed;
		mInitialSpeed = speed;
		mHunted = false;
		mBrake = false;
		mSpinning = false;
		mSpinPos = 0.0f;
		mBraking = true;
		mSteer = 0.0f;
		mSteerTurned = 0.0f;
		mInWater = false;
		mDrowned = false;
		mUnderwaterFacts = null;
		mCrashedWithPlayer = false;
		mCameraFollowSet = false;
		mScoredBahnPosition = 0.0f;
		mScoredBahnPos.Value = 0.0f;
		BahnPosition = bahnPos;
		mHasCrashed = false;
		mHasCrashedRP.Value = false;

		if (shadow != null) {
			shadow.gameObject.SetActive(true);
		}
		if (mTruck == null) {
			var rb = GetComponent<Rigidbody>();
			if (IsPlayer) {
				StartBodyAndWheels();
			} else {
				if (wheels != null) {
					wheels.SetActive(false);
				}
				SetBodyLayer(KinematicLayer);
			}
			if (rb != null) {
				rb.isKinematic = !IsPlayer;
				rb.mass = bodyProperties.mass;
				rb.drag = bodyProperties.drag;
				rb.angularDrag = bodyProperties.angularDrag;
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
		}
		if (mPart != null) {
			PlaceOnRoad();
		}
	}

	/// <summary>
	/// Switches the body colliders and the wheels to physics, e.g. after the hijack put a new body
	/// and new wheels on the car.
	/// </summary>
	public void StartBodyAndWheels()
	{
		if (wheels != null) {
			wheels.SetActive(true);
		}
		if (body != null) {
			body.SetActive(true);
		}
		SetBodyLayer(DefaultLayer);
		mRigidbodies = null;
	}

	private void SetBodyLayer(int layer)
	{
		if (body == null) {
			return;
		}
		foreach (var c in body.GetComponentsInChildren<Collider>(true)) {
			if (c.gameObject.layer != WheelPlatformLayer) {
				c.gameObject.layer = layer;
			}
		}
	}

	/// <summary>
	/// One frame of driving: speed, lane change, jump, the move along the road and onto the next
	/// part, and the crash checks of traffic. A crashed car moves as a free body instead.
	/// </summary>
	public void DoUpdate(float dt)
	{
		if (mAutobahn == null) {
			return;
		}
		if (!mHasCrashed && mTruck != null && mTruck.HasSpawnedPhysics) {
			// Something hit the truck's trigger and set its bodies free.
			Crash(0.0f);
		}
		if (mHasCrashed) {
			UpdateCrashed(dt);
			return;
		}

		if (!IsPlayer) {
			if (mBrake) {
				m_Speed = Mathf.Max(0.0f, m_Speed - ksBrakeDeceleration * dt);
			} else if (!mHunted) {
				m_Speed = Mathf.MoveTowards(m_Speed, mInitialSpeed, m_Acceleration * dt);
			}
		}
		mBrake = false;
		mHunted = false;

		if (mChangingLane != 0) {
			mLaneChangeTime += dt;
			if (mLaneChangeTime >= ksLaneChangeTime) {
				mLane += mChangingLane;
				mChangingLane = 0;
				mLaneChangeTime = 0.0f;
			}
		}

		if (mSpinning) {
			mSpinPos += 360.0f * dt / ksSpinTime;
			if (mSpinPos >= 360.0f) {
				mSpinning = false;
				mSpinPos = 0.0f;
			}
		}

		BahnPosition = mBahnPosition + Direction * m_Speed * dt;
		if (!UpdatePart()) {
			return;
		}

		if (mBahnPosition > mScoredBahnPosition) {
			mScoredBahnPosition = mBahnPosition;
			mScoredBahnPos.Value = mBahnPosition;
		}

		PlaceOnRoad();

		if (IsPlayer) {
			// The median has a barrier except where the road is open; a tank or a jump gets over it.
			if (mLane == 0 && mChangingLane == 0 && !mPart.isOpen && !HasShield) {
				Crash(m_Speed * m_Speed);
			}
		} else {
			var ahead = mLaneEntry != null ? (mReversed ? mLaneEntry.Prev : mLaneEntry.Next) : null;
			if (ahead != null) {
				CheckCrashWithNextCar(ahead.Car);
			}
			var player = mAutobahn.playerCar;
			if (!mHasCrashed && player != null && player != this && Overlaps(player)) {
				CrashInto(player);
			}
		}
	}

	/// <summary>
	/// Moves to the part under the car. Traffic that has left the laid road (or is on a part already
	/// taken away) is despawned when Autobahn allows it; returns false then, or when there is no part.
	/// </summary>
	private bool UpdatePart()
	{
		var part = mAutobahn.GetPart(mBahnPosition, mPart);
		if ((part == null || part.Removed) && !IsPlayer && mAutobahn.CanDespawn(mPart, part, mReversed, mBahnPosition)) {
			DespawnCar();
			return false;
		}
		if (part != null) {
			mPart = part;
		}
		return mPart != null;
	}

	/// <summary>
	/// Places the car (a truck through Truck) at its position and lane, sets its velocity, the steering
	/// of its front wheels and the pose of its mesh.
	/// </summary>
	private void PlaceOnRoad()
	{
		float lanePos = LanePosition;
		float t = mLaneChangeTime / ksLaneChangeTime;
		float laneChange = mChangingLane * Mathf.Sin(t * Mathf.PI);
		Quaternion roadRot = mPart.GetCarRotation(mBahnPosition);
		Quaternion model = mReversed ? modelRotationReversed : modelRotation;
		Quaternion steer = Quaternion.Euler(0.0f, ksLaneChangeYaw * laneChange, 0.0f);

		mRelX = AutobahnPart.GetRelPosX(lanePos);
		mVelocity = roadRot * Vector3.forward * (Direction * m_Speed);
		mActualVelocity = mVelocity;
		if (mChangingLane != 0) {
			float width = AutobahnPart.GetRelPosX(mLane + mChangingLane) - AutobahnPart.GetRelPosX(mLane);
			mActualVelocity += roadRot * Vector3.right * (width / ksLaneChangeTime);
		}

		if (mTruck != null) {
			// The truck's origin is half the hanger length ahead of the rig's centre.
			float d = Direction * mTruck.hangerLength * 0.5f;
			var front = mAutobahn.GetPart(mBahnPosition + d, mPart) ?? mPart;
			var back = mAutobahn.GetPart(mBahnPosition - d, mPart) ?? mPart;
			Vector3 pos = front.GetCarPosition(mBahnPosition + d, lanePos);
			Quaternion rot = front.GetCarRotation(mBahnPosition + d) * model;
			transform.position = pos;
			transform.rotation = rot;
			mTruck.UpdateTransform(pos, rot, back.GetCarRotation(mBahnPosition - d) * model);
			mTruck.SetVelocity(mActualVelocity, mActualVelocity);
		} else {
			transform.position = mPart.GetCarPosition(mBahnPosition, lanePos);
			transform.rotation = roadRot * steer * model;
			var rb = GetComponent<Rigidbody>();
			if (rb != null) {
				rb.velocity = mActualVelocity;
			}
			PlaceMesh();
		}

		if (wheelFrontLeft != null || wheelFrontRight != null) {
			float wheelBase = length * 0.6f;
			if (wheelFrontLeft != null && wheelBackLeft != null) {
				wheelBase = Mathf.Abs(wheelFrontLeft.transform.localPosition.z - wheelBackLeft.transform.localPosition.z);
			}
			float angle = mPart.GetCarSteering(wheelBase, transform.position);
			if (float.IsNaN(angle)) {
				angle = 0.0f;
			}
			angle = angle * Direction + ksLaneChangeSteer * laneChange;
			if (wheelFrontLeft != null) {
				wheelFrontLeft.steerAngle = angle;
			}
			if (wheelFrontRight != null) {
				wheelFrontRight.steerAngle = angle;
			}
		}
		if (wheelMeshes != null) {
			foreach (var wm in wheelMeshes) {
				if (wm != null) {
					wm.SetRotationUsingBahnPosition(mBahnPosition * Direction);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the mesh on the car; during a jump it is lifted on an arc and rolled once around.
	/// </summary>
	private void PlaceMesh()
	{
		if (meshTransform == null) {
			return;
		}
		if (meshTransform.parent != transform) {
			meshTransform.SetParent(transform, false);
		}
		if (mSpinning) {
			float t = mSpinPos / 360.0f;
			meshTransform.localPosition = new Vector3(0.0f, 4.0f * ksJumpHeight * t * (1.0f - t), 0.0f);
			meshTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, mSpinPos);
		} else {
			meshTransform.localPosition = Vector3.zero;
			meshTransform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Starts moving to the neighbouring lane (-1 toward lower lane ids, i.e. left). Lanes go from -3
	/// to 3; the median, lane 0, can only be entered where the road is open, or by a tank.
	/// </summary>
	public void ChangeLane(int dir)
	{
		if (mHasCrashed || mChangingLane != 0 || dir == 0) {
			return;
		}
		dir = dir > 0 ? 1 : -1;
		int target = mLane + dir;
		if (target < -3 || target > 3) {
			return;
		}
		if (target == 0 && !tankMode && (mPart == null || !mPart.isOpen)) {
			return;
		}
		mChangingLane = dir;
		mLaneChangeTime = 0.0f;
	}

	/// <summary>
	/// The magnet pulls this car: its speed is set from outside this frame.
	/// </summary>
	public void Hunt()
	{
		mHunted = true;
	}

	/// <summary>
	/// Brakes this frame; afterwards the car speeds up to its lane speed again.
	/// </summary>
	public void Brake()
	{
		mBrake = true;
	}

	/// <summary>
	/// Steers a rolling wreck to its right (positive) or left (negative), by up to ksSteerAngle
	/// degrees per unit, so that it leaves the lane.
	/// </summary>
	public void SteerTo(float dir)
	{
		mSteer = dir;
		mSteerTurned = 0.0f;
		float angle = Mathf.Clamp(dir * 20.0f, -30.0f, 30.0f);
		if (wheelFrontLeft != null) {
			wheelFrontLeft.steerAngle = angle;
		}
		if (wheelFrontRight != null) {
			wheelFrontRight.steerAngle = angle;
		}
	}

	public void Honk()
	{
		if (honkAudioSource != null && !honkAudioSource.isPlaying) {
			honkAudioSource.Play();
		}
	}

	// ========================================
	// Crashes
	// ========================================

	/// <summary>
	/// Crashes into the car ahead (or a car after it, where the one ahead is a wreck beside the lane)
	/// once they touch. A jumping car passes over them.
	/// </summary>
	public void CheckCrashWithNextCar(Car next)
	{
		if (next == null || mHasCrashed || mSpinning || mAutobahn == null) {
			return;
		}
		float dir = Direction;
		float myFront = mBahnPosition + dir * length * 0.5f;
		var entry = next.mLaneEntry;
		var other = next;
		while (other != null) {
			if (other != this && Overlaps(other)) {
				CrashInto(other);
				return;
			}
			float otherRear = other.mBahnPosition - dir * other.length * 0.5f;
			if ((otherRear - myFront) * dir > 0.0f || entry == null) {
				return;
			}
			entry = dir > 0.0f ? entry.Next : entry.Prev;
			other = entry != null ? entry.Car : null;
		}
	}

	private bool Overlaps(Car other)
	{
		if (other.mAutobahn == null) {
			return false;
		}
		if (Mathf.Abs(other.mBahnPosition - mBahnPosition) >= (length + other.length) * 0.5f) {
			return false;
		}
		return Mathf.Abs(other.mRelX - mRelX) < ksCarWidth;
	}

	/// <summary>
	/// Both cars crash and share their momentum, parting again a little. A tank is not moved and
	/// pushes the other car ahead.
	/// </summary>
	private void CrashInto(Car other)
	{
		if (mSpinning || other.mSpinning) {
			return;
		}
		Vector3 v1 = ActualVelocity;
		Vector3 v2 = other.ActualVelocity;
		Vector3 rel = v1 - v2;
		float force = rel.sqrMagnitude;
		float share = Mass / (Mass + other.Mass);
		if (tankMode) {
			share = 1.0f;
		} else if (other.tankMode) {
			share = 0.0f;
		}
		Vector3 common = v1 * share + v2 * (1.0f - share);
		Vector3 side = Vector3.Cross(Vector3.up, rel).normalized * (rel.magnitude * UnityEngine.Random.Range(-0.15f, 0.15f));

		if (!tankMode) {
			TakeHit(force, common - rel * (ksRestitution * (1.0f - share)) - side);
		}
		if (!other.tankMode) {
			other.TakeHit(force, common + rel * (ksRestitution * share) + side);
		}
		NoteCrashWithPlayer(other);
	}

	private void TakeHit(float force, Vector3 velocity)
	{
		if (!mHasCrashed) {
			Crash(force);
		} else {
			AddDamage(force * Mass * ksCrashDamageFact);
		}
		float spin = Mathf.Min(Mathf.Sqrt(force) * 0.1f, 3.0f) * UnityEngine.Random.Range(-1.0f, 1.0f);
		foreach (var rb in Rigidbodies) {
			if (rb != null && !rb.isKinematic) {
				rb.velocity = velocity;
				rb.angularVelocity += Vector3.up * spin;
			}
		}
	}

	/// <summary>
	/// The player's car learns of each traffic car it touched, once per car.
	/// </summary>
	private void NoteCrashWithPlayer(Car other)
	{
		Car player = IsPlayer ? this : (other.IsPlayer ? other : null);
		Car traffic = IsPlayer ? other : this;
		if (player == null || traffic.IsPlayer || traffic.mCrashedWithPlayer) {
			return;
		}
		traffic.mCrashedWithPlayer = true;
		player.SendMessage("OnCarCrashedWithPlayer", traffic, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Turns the car into free bodies that keep its velocity. A braked wreck (brake true) slides to a
	/// stop; an unbraked one rolls on and can be steered off the lane (SteerTo). Traffic reports to
	/// the player's car: the crash, and its damage. Sends "OnCrashed" with this car.
	/// </summary>
	public void Crash(float force, bool brake = true)
	{
		if (mHasCrashed) {
			return;
		}
		Vector3 velocity = ActualVelocity;
		mGroundY = mPart != null ? mPart.GetCarPosition(mBahnPosition, LanePosition).y : transform.position.y;
		mHasCrashed = true;
		mBraking = brake;
		mChangingLane = 0;
		mLaneChangeTime = 0.0f;
		mSpinning = false;
		mSpinPos = 0.0f;

		if (mTruck != null) {
			mTruck.SetVelocity(velocity, velocity);
			mTruck.SpawnPhysics();
		} else {
			PlaceMesh();
			StartBodyAndWheels();
			var rb = GetComponent<Rigidbody>();
			if (rb != null) {
				rb.isKinematic = false;
				rb.velocity = velocity;
				rb.angularVelocity = Vector3.zero;
			}
		}
		mRigidbodies = null;
		if (shadow != null) {
			shadow.gameObject.SetActive(false);
		}
		var lane = mAutobahn != null ? mAutobahn.GetLane(mLane) : null;
		if (lane != null) {
			lane.MarkCrashed(IsPlayer);
		}
		mHasCrashedRP.Value = true;

		if (!IsPlayer) {
			var p = ReportTo;
			if (p != null) {
				p.CarCrashed(carType, actualCarType);
			}
		}
		AddDamage(force * Mass * ksCrashDamageFact);

		SendMessage("OnCrashed", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// An explosion reaches the car: a tank takes it as engine damage and crashes only when that is
	/// used up; any other car crashes. True when the car is crashed by it.
	/// </summary>
	public bool CrashByExplosion(float damage)
	{
		if (mTank != null) {
			return mTank.CrashByExplosion(damage);
		}
		if (!mHasCrashed) {
			Crash(0.0f);
		}
		return true;
	}

	public void ApplyDamageForBody(float damage, Rigidbody body)
	{
		AddDamage(damage);
	}

	public void ApplyExplosionDamage(float damage, Rigidbody body)
	{
		AddDamage(damage);
	}

	public void ApplySimpleDamage(float damage, Rigidbody body)
	{
		AddDamage(damage);
	}

	/// <summary>
	/// Damage of traffic is the player's score, raised by the player's multiplier; the player's own
	/// damage counts for nothing.
	/// </summary>
	private void AddDamage(float damage)
	{
		if (damage <= 0.0f || IsPlayer) {
			return;
		}
		var p = ReportTo;
		if (p != null) {
			p.damageCaused.Value += damage * p.DamageMultiplicator;
		}
	}

	/// <summary>
	/// Collisions that the engine (here the host or a test) reports. An uncrashed car crashes unless
	/// shielded; a wreck takes more damage.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		var other = collision.gameObject;
		if (other == null || IsHarmless(other)) {
			return;
		}
		var otherCar = FindCarInParents(other.transform);
		if (otherCar == this) {
			return;
		}
		Hit(otherCar, collision.relativeVelocity.sqrMagnitude);
	}

	/// <summary>
	/// Cars driving into the trigger colliders of a kinematic car crash it.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if (other.isTrigger || IsHarmless(other.gameObject)) {
			return;
		}
		var otherCar = other.attachedRigidbody != null ? GetCar(other.attachedRigidbody) : FindCarInParents(other.transform);
		if (otherCar == null || otherCar == this) {
			return;
		}
		Hit(otherCar, (otherCar.ActualVelocity - ActualVelocity).sqrMagnitude);
	}

	private static bool IsHarmless(GameObject obj)
	{
		return obj.CompareTag(Tags.Decor) || obj.CompareTag(Tags.Collectable) || obj.CompareTag(Tags.Sensor);
	}

	private void Hit(Car otherCar, float force)
	{
		if (!mHasCrashed) {
			if (HasShield || (otherCar != null && otherCar.mSpinning)) {
				return;
			}
			Crash(force);
		} else {
			AddDamage(force * Mass * ksCrashDamageFact);
		}
		if (otherCar != null) {
			NoteCrashWithPlayer(otherCar);
		}
	}

	/// <summary>
	/// A wreck's frame: its bodies move by their velocity, fall to the road, and slow down by drag,
	/// water and friction. Its road position follows the main body. While it is still fast it counts
	/// as a crash going on, and it offers itself to the crash camera.
	/// </summary>
	private void UpdateCrashed(float dt)
	{
		var bodies = Rigidbodies;
		if (mUnderwaterFacts == null || mUnderwaterFacts.Length != bodies.Length) {
			mUnderwaterFacts = new float[bodies.Length];
		}
		float turn = 0.0f;
		if (!mBraking && mSteer != 0.0f) {
			turn = Mathf.Min(ksSteerRate * Mathf.Abs(mSteer) * dt, ksSteerAngle * Mathf.Abs(mSteer) - mSteerTurned);
			turn = Mathf.Max(turn, 0.0f);
			mSteerTurned += turn;
			turn *= Mathf.Sign(mSteer);
		}
		for (int i = 0; i < bodies.Length; ++i) {
			MoveBody(bodies[i], mUnderwaterFacts[i], turn, dt);
		}
		if (mTruck != null) {
			mTruck.UpdatePeakAltitude();
		}

		var main = MainBody;
		Vector3 pos = main != null ? main.transform.position : transform.position;
		if (mPart != null) {
			float relX;
			BahnPosition = mPart.GetBahnPosition(pos, out relX);
			mRelX = relX;
		}
		if (!UpdatePart()) {
			return;
		}

		float sqrVel = MainBodyVelocity.sqrMagnitude;
		if (!IsPlayer && sqrVel >= ksRestVelocity * ksRestVelocity) {
			var p = ReportTo;
			if (p != null) {
				++p.crashesActive;
			}
		}
		var ccc = CrashCamController.Instance;
		if (ccc != null) {
			Transform target = mTruck != null && main != null ? main.transform : (meshTransform != null ? meshTransform : transform);
			ccc.ReportCrash(target, 0.5f * Mass * sqrVel);
		}
	}

	private void MoveBody(Rigidbody rb, float underwater, float turn, float dt)
	{
		if (rb == null || rb.isKinematic) {
			return;
		}
		Transform t = rb.transform;
		Vector3 p = t.position;
		Vector3 v = rb.velocity;
		float floorY = mInWater ? mWaterBottomY : mGroundY;
		bool grounded = p.y <= floorY + 0.01f;

		if (turn != 0.0f && grounded) {
			var q = Quaternion.AngleAxis(turn, Vector3.up);
			v = q * v;
			t.rotation = q * t.rotation;
		}
		if (!grounded || v.y > 0.0f) {
			v.y -= ksGravity * dt;
		}
		v *= Mathf.Clamp01(1.0f - (rb.drag + underwater * ksWaterDrag) * dt);
		if (grounded) {
			var flat = new Vector3(v.x, 0.0f, v.z);
			float s = Mathf.Max(0.0f, flat.magnitude - (mBraking ? ksBrakedFriction : ksRollingFriction) * dt);
			flat = flat.normalized * s;
			v.x = flat.x;
			v.z = flat.z;
		}
		p += v * dt;
		if (p.y < floorY) {
			p.y = floorY;
			if (v.y < 0.0f) {
				v.y = 0.0f;
			}
		}
		t.position = p;
		rb.velocity = v;

		Vector3 w = rb.angularVelocity * Mathf.Clamp01(1.0f - (rb.angularDrag + (grounded ? ksGroundAngularDrag : 0.0f)) * dt);
		if (w.sqrMagnitude > 1e-6f) {
			t.rotation = Quaternion.AngleAxis(w.magnitude * Mathf.Rad2Deg * dt, w.normalized) * t.rotation;
		}
		rb.angularVelocity = w;
	}

	// ========================================
	// Water
	// ========================================

	/// <summary>
	/// The car has entered water: from now on it is no longer held up by the road but sinks to the
	/// bottom.
	/// </summary>
	public void setInWater()
	{
		if (mInWater) {
			return;
		}
		mInWater = true;
		var main = MainBody;
		mWaterBottomY = (main != null ? main.transform.position.y : transform.position.y) - ksWaterDepth;
	}

	/// <summary>
	/// The car is fully under water; the player's car counts it once.
	/// </summary>
	public void setUnderwater()
	{
		if (mDrowned) {
			return;
		}
		mDrowned = true;
		var p = ReportTo;
		if (p != null) {
			p.CarDrowned();
		}
	}

	/// <summary>
	/// Share (0..1) of a body under water; it slows that body down.
	/// </summary>
	public void SetUnderwaterFact(float fact, Rigidbody body)
	{
		var bodies = Rigidbodies;
		if (mUnderwaterFacts == null || mUnderwaterFacts.Length != bodies.Length) {
			mUnderwaterFacts = new float[bodies.Length];
		}
		for (int i = 0; i < bodies.Length; ++i) {
			if (bodies[i] == body) {
				mUnderwaterFacts[i] = Mathf.Clamp01(fact);
			}
		}
	}

	// ========================================
	// Camera
	// ========================================

	/// <summary>
	/// Puts the camera rig behind the car (through the road part) and the curved-world pivot under
	/// it. After the crash it follows the crash camera's target, or the wreck, easing to it.
	/// </summary>
	public void UpdateCamera(GameObject cameraObj, Transform curvedWorldPivot)
	{
		if (mPart == null || mAutobahn == null) {
			return;
		}
		float distance = playerCar != null ? playerCar.cameraDistance : PlayerCar.msDefaultCameraDistance;
		AutobahnPart part = mPart;
		float pos = mBahnPosition;
		float lanePos = LanePosition;
		Vector3 follow;
		if (!mHasCrashed) {
			follow = mPart.GetCarPosition(mBahnPosition, lanePos);
			mCameraFollowPos = follow;
			mCameraFollowSet = true;
		} else {
			Transform target = CrashCamController.Instance != null ? CrashCamController.Instance.target : null;
			if (target == null || !target.gameObject.activeInHierarchy) {
				target = meshTransform != null ? meshTransform : transform;
			}
			Vector3 targetPos = target.position;
			float relX;
			pos = mPart.GetBahnPosition(targetPos, out relX);
			part = mAutobahn.GetPart(pos, mPart) ?? mPart;
			lanePos = 0.0f;
			follow = new Vector3(targetPos.x, part.GetCarPosition(pos, 0.0f).y, targetPos.z);
			if (!mCameraFollowSet) {
				mCameraFollowPos = follow;
				mCameraFollowSet = true;
			}
			mCameraFollowPos = Vector3.Lerp(mCameraFollowPos, follow, Mathf.Clamp01(Time.deltaTime * ksCameraFollowRate));
		}
		if (cameraObj != null && cameraObj.transform.parent != null) {
			part.UpdateCamera(cameraObj, mCameraFollowPos, pos, lanePos, true, distance);
		}
		if (curvedWorldPivot != null) {
			curvedWorldPivot.position = mCameraFollowPos;
		}
	}

	// ========================================
	// Lane entry and pool
	// ========================================

	public void RemoveLaneEntry()
	{
		if (mLaneEntry != null) {
			if (mLaneEntry.Lane != null) {
				mLaneEntry.Lane.RemoveCarEntry(mLaneEntry);
			}
			mLaneEntry = null;
		}
	}

	/// <summary>
	/// Takes traffic off the road and back to the Vehicles pool. Also the message a wheel sends up
	/// when the road under it is gone. The player's car is not pooled and stays.
	/// </summary>
	public void DespawnCar()
	{
		if (IsPlayer) {
			return;
		}
		RemoveLaneEntry();
		var autobahn = mAutobahn != null ? mAutobahn : Autobahn.Instance;
		mAutobahn = null;
		mPart = null;
		if (autobahn != null && autobahn.VehiclesPool != null && gameObject.activeSelf) {
			autobahn.VehiclesPool.Despawn(transform);
		}
	}

	void OnDespawned()
	{
		RemoveLaneEntry();
		mAutobahn = null;
		mPart = null;
	}

	// ========================================
	// Power-ups
	// ========================================

	/// <summary>
	/// Fits the power-up of info to the car, or none for null, and takes the previous one off. The
	/// prefab's parts (the direct children of its root) become children of the car, placed by the
	/// anchors saved for this car model; its IPowerUp component is re-created on the car itself, where
	/// the car's messages (OnSwipeUp, HandleDoubleTap, DoAction, OnCrashed) reach it and where a part
	/// looking for it in its parent finds it. The rest of the prefab's root stays as a child.
	/// </summary>
	public void ReplacePowerUp(PowerUpInfo info, PlayerCar playerCar)
	{
		RemovePowerUp();
		if (info == null || info.prefab == null) {
			return;
		}

		GameObject holder = Instantiate(info.prefab, transform);
		holder.transform.localPosition = Vector3.zero;
		holder.transform.localRotation = Quaternion.identity;
		holder.transform.localScale = Vector3.one;
		var source = holder.GetComponent<IPowerUp>() as MonoBehaviour;
		if (source == null) {
			Debug.LogError("[Car] Power-up prefab without IPowerUp: " + info.prefab.name);
			Destroy(holder);
			return;
		}

		PowerUpInfo.AnchorListForModel anchors = null;
		if (info.anchorsForModels != null) {
			string modelId = meshTransform != null ? meshTransform.name.Replace("(Clone)", "").Trim() : name;
			anchors = info.anchorsForModels.Find(l => l.modelId == modelId);
		}
		var parts = new List<Transform>();
		for (int i = 0; i < holder.transform.childCount; ++i) {
			parts.Add(holder.transform.GetChild(i));
		}
		foreach (var part in parts) {
			part.SetParent(transform, false);
			PowerUpInfo.Anchor anchor = null;
			if (anchors != null && anchors.anchors != null) {
				anchor = anchors.anchors.Find(a => a.name == part.name);
			}
			if (anchor != null) {
				part.localPosition = anchor.position;
				part.localRotation = anchor.rotation;
				part.localScale = anchor.scale;
			}
			mPowerUpParts.Add(part);
		}

		var powerUp = (MonoBehaviour)gameObject.AddComponent(source.GetType());
		CopySerializedFields(source, powerUp);
		DestroyImmediate(source);
		mPowerUp = powerUp;
		mPowerUpHolder = holder;

		((IPowerUp)powerUp).AddToCar(this, playerCar, GetComponent<Rigidbody>());
	}

	/// <summary>
	/// The parts are hidden at once; they and the component go later (ksPowerUpRemoveDelay).
	/// </summary>
	private void RemovePowerUp()
	{
		foreach (var part in mPowerUpParts) {
			if (part != null) {
				part.gameObject.SetActive(false);
				Destroy(part.gameObject, ksPowerUpRemoveDelay);
			}
		}
		mPowerUpParts.Clear();
		if (mPowerUpHolder != null) {
			mPowerUpHolder.SetActive(false);
			Destroy(mPowerUpHolder, ksPowerUpRemoveDelay);
		}
		if (mPowerUp != null) {
			Destroy(mPowerUp, ksPowerUpRemoveDelay);
		}
		mPowerUpHolder = null;
		mPowerUp = null;
	}

	/// <summary>
	/// Copies what the engine would serialize: public and [SerializeField] fields of the script.
	/// </summary>
	private static void CopySerializedFields(MonoBehaviour from, MonoBehaviour to)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (var type = from.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
			foreach (var field in type.GetFields(flags)) {
				if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(System.NonSerializedAttribute), false)) {
					continue;
				}
				if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) {
					continue;
				}
				field.SetValue(to, field.GetValue(from));
			}
		}
	}
}
