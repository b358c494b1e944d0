/*
 * Runs a truck of tractor, trailer and an optional hanger as kinematic bodies that UpdateTransform
 * poses from outside until a trigger contact calls SpawnPhysics. SpawnPhysics hands the bodies to
 * the physics engine, and OnDespawned puts everything back for reuse. The offsets captured in
 * Awake and the hinge settings saved in Start are the reference pose both of those steps rely on.
 * The mHasSpawnedPhysics flag gates UpdateTransform and SpawnPhysics. SetVelocity must be called
 * before a crash for the wreck to keep moving.
 */
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Keeps the truck kinematic, driven by UpdateTransform, until it is hit. Then it turns into free
/// rigidbodies with wheels and active colliders.
/// </summary>
[RequireComponent(typeof(Car))]
public class Truck : MonoBehaviour
{
    public float hangerLength = 16.0f;

    /// <summary>
    /// Stored by SetVelocity and applied only in SpawnPhysics, to the tractor and trailer here and
    /// to the hanger through hangerVelocity. Both stay zero if SetVelocity is never called.
    /// </summary>
    private Vector3 velocity;
    private Vector3 hangerVelocity;

    public Rigidbody tractor;
    public Rigidbody trailer;
    /// <summary>
    /// A null hanger means a two-section truck, and every hanger step below is skipped.
    /// </summary>
    public Rigidbody hanger;

    public Transform tractorMesh;
    public Transform trailerMesh;
    public Transform hangerMesh;
    public Transform hangerConnector;
    public GameObject hangerShadow;

    public GameObject tractorWheels;
    public GameObject trailerWheels;
    public GameObject hangerWheels;

    public GameObject tractorColliders;
    public GameObject trailerColliders;
    public GameObject hangerColliders;

    /// <summary>
    /// Local positions taken from the scene layout in Awake. UpdateTransform uses them to place
    /// bodies around the car pose, and OnDespawned uses them to restore bodies and meshes.
    /// mHangerOffset stays zero without a hanger.
    /// </summary>
    private Vector3 mTractorOffset;
    private Vector3 mTrailerOffset;
    private Vector3 mHangerOffset;

    /// <summary>
    /// These start at zero, so a body that never rises above y = 0 reports 0. For example, heights
    /// of -2 then -1 leave the value at 0.
    /// </summary>
    private float mTractorPeakAltitude;
    private float mTrailerPeakAltitude;
    private float mHangerPeakAltitude;

    private HingeJointProperties mTractorJointProps;
    /// <summary>
    /// Filled only when a hanger exists, because the trailer's hinge connects it to the hanger.
    /// </summary>
    private HingeJointProperties mTrailerJointProps;

    private bool mHasSpawnedPhysics = false;

    Car mCar;

    public bool HasSpawnedPhysics
    {
        get { return mHasSpawnedPhysics; }
    }

    void Awake()
    {
        // Awake runs before Start and before any despawn, so offsets are available to every later
        // step.
        mCar = GetComponent<Car>();

        mTractorOffset = tractor.transform.localPosition;
        mTrailerOffset = trailer.transform.localPosition;
        if (hanger != null)
        {
            mHangerOffset = hanger.transform.localPosition;
        }
    }

    /// <summary>
    /// Colliders on the wheel platform layer keep their layer.
    /// </summary>
    void SetColliderLayer(int l)
    {
        // The root body objects take the new layer without the wheel platform check that the child
        // colliders get.
        tractor.gameObject.layer = l;
        trailer.gameObject.layer = l;

        Collider[] c = tractorColliders.GetComponentsInChildren<Collider>();

        int collider_count = c.Length;
        for (int i = 0; i < collider_count; ++i)
        {
            GameObject obj = c[i].gameObject;
            if (obj.layer != Car.WheelPlatformLayer)
            {
                obj.layer = l;
            }
        }

        c = trailerColliders.GetComponentsInChildren<Collider>();

        collider_count = c.Length;
        for (int i = 0; i < collider_count; ++i)
        {
            GameObject obj = c[i].gameObject;
            if (obj.layer != Car.WheelPlatformLayer)
            {
                obj.layer = l;
            }
        }

        // When a hanger is present, hangerColliders must be assigned too.
        if (hanger != null)
        {
            hanger.gameObject.layer = l;

            c = hangerColliders.GetComponentsInChildren<Collider>();

            collider_count = c.Length;
            for (int i = 0; i < collider_count; ++i)
            {
                GameObject obj = c[i].gameObject;
                if (obj.layer != Car.WheelPlatformLayer)
                {
                    obj.layer = l;
                }
            }
        }
    }

    void Start()
    {
        // A car that has already crashed by Start keeps its wheels and collider layers as they
        // are.
        if (!mCar.HasCrashed)
        {
            tractorWheels.SetActive(false);
            trailerWheels.SetActive(false);
            if (hangerWheels != null)
            {
                hangerWheels.SetActive(false);
            }

            SetColliderLayer(Car.KinematicLayer);
        }

        // The hinge settings are saved so OnDespawned can rebuild joints that physics may have
        // broken while the truck was free.
        mTractorJointProps.CopyFromJoint(tractor.GetComponent<HingeJoint>());
        if (hanger != null)
        {
            mTrailerJointProps.CopyFromJoint(trailer.GetComponent<HingeJoint>());
        }
    }

    void OnSpawned()
    {
        // Restores the intact look that SpawnPhysics changes by hiding the wheels and showing the
        // shadow again. The layer reset is left to OnDespawned.
        tractorWheels.SetActive(false);
        trailerWheels.SetActive(false);
        if (hangerWheels != null)
        {
            hangerWheels.SetActive(false);
        }
        if (hangerShadow != null)
        {
            hangerShadow.SetActive(true);
        }
    }

    /// <summary>
    /// Undoes SpawnPhysics for pooled reuse. Meshes go back under the car mesh, bodies become
    /// kinematic at their offsets, and joints are re-added.
    /// </summary>
    void OnDespawned()
    {
        // The mesh root goes back to the car origin first, so the offsets below are measured from
        // it.
        mCar.meshTransform.localPosition = Vector3.zero;
        tractorMesh.parent = mCar.meshTransform;
        tractorMesh.localPosition = mTractorOffset;
        tractorMesh.localRotation = Quaternion.identity;

        trailerMesh.parent = mCar.meshTransform;
        trailerMesh.localPosition = mTrailerOffset;
        trailerMesh.localRotation = Quaternion.identity;

        if (hangerMesh != null)
        {
            // The hanger mesh returns under its connector rather than the car mesh, which lets
            // UpdateTransform rotate it separately.
            hangerMesh.parent = hangerConnector;
            hangerMesh.localPosition = Vector3.zero;
            hangerMesh.localRotation = Quaternion.identity;
        }

        tractor.isKinematic = true;
        trailer.isKinematic = true;
        if (hanger != null)
        {
            hanger.isKinematic = true;
        }

        SetColliderLayer(Car.KinematicLayer);

        tractor.transform.localPosition = mTractorOffset;
        tractor.transform.localRotation = Quaternion.identity;

        trailer.transform.localPosition = mTrailerOffset;
        trailer.transform.localRotation = Quaternion.identity;

        if (hanger != null)
        {
            hanger.transform.localPosition = mHangerOffset;
            hanger.transform.localRotation = Quaternion.identity;
        }

        // Joints are re-created only when they are missing.
        if (tractor.GetComponent<HingeJoint>() == null)
        {
            HingeJoint j = tractor.gameObject.AddComponent<HingeJoint>();
            mTractorJointProps.SetToJoint(j);
            j.connectedBody = trailer;
        }
        if (hanger != null && trailer.GetComponent<HingeJoint>() == null)
        {
            HingeJoint j = trailer.gameObject.AddComponent<HingeJoint>();
            mTrailerJointProps.SetToJoint(j);
            j.connectedBody = hanger;
        }

        // Peak heights restart so the next use begins fresh.
        mTractorPeakAltitude =
            mTrailerPeakAltitude =
            mHangerPeakAltitude = 0.0f;

        mHasSpawnedPhysics = false;
    }

    public void UpdateTransform(Vector3 newPos, Quaternion rotation, Quaternion hangerRotation)
    {
        // Once physics has spawned, the bodies move freely and outside pose updates are ignored.
        if (!mHasSpawnedPhysics)
        {
            // The offset is rotated with the truck. For example, an offset of (0,0,-5) under a 90°
            // yaw becomes (-5,0,0), so newPos (10,0,0) puts the trailer at (5,0,0).
            trailer.MovePosition(newPos + rotation * mTrailerOffset);
            trailer.MoveRotation(rotation);

            tractor.MovePosition(newPos + rotation * mTractorOffset);
            tractor.MoveRotation(rotation);

            // The mesh root is a plain transform, so it is set directly rather than moved through
            // a rigidbody.
            mCar.meshTransform.position =
                newPos;
            mCar.meshTransform.rotation =
                rotation;

            if (hanger != null)
            {
                // The hanger mesh follows its connector and is rotated separately. Its body is
                // then moved to match.
                hangerMesh.rotation = hangerRotation;
                // hangerMesh.position already reflects the connector and the rotation just
                // applied.
                hanger.MovePosition(hangerMesh.position);
                hanger.MoveRotation(hangerMesh.rotation);
            }
        }
    }

    public void SetVelocity(Vector3 vel, Vector3 hangerVel)
    {
        // Storing only; nothing moves until SpawnPhysics reads these.
        velocity = vel;
        hangerVelocity = hangerVel;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Decor and collectables never break the truck.
        if (other.gameObject.CompareTag(Tags.Decor) ||
            other.gameObject.CompareTag(Tags.Collectable))
        {
            return;
        }

        // Only contacts whose rigidbody carries a Car are crashed. Any other contact still falls
        // through to SpawnPhysics.
        if (other.attachedRigidbody != null)
        {
            Car pc = other.attachedRigidbody.GetComponent<Car>();
            if (pc != null)
            {
                // A shielded car is spared, but the truck still breaks apart.
                if (!pc.HasShield)
                {
                    // The crash strength is the squared speed difference between the two cars.
                    pc.Crash((pc.ActualVelocity - mCar.ActualVelocity).sqrMagnitude);
                }
            }
        }

        SpawnPhysics();
    }

    public void SpawnPhysics()
    {
        // Runs only once per spawn. OnDespawned resets the flag.
        if (mHasSpawnedPhysics)
        {
            return;
        }

        mHasSpawnedPhysics = true;

        // Meshes move under their bodies, so from here on they follow the simulation instead of
        // the car mesh root.
        tractorMesh.parent = tractor.transform;
        trailerMesh.parent = trailer.transform;
        tractorMesh.localPosition = Vector3.zero;
        tractorMesh.localRotation = Quaternion.identity;
        trailerMesh.localPosition = Vector3.zero;
        trailerMesh.localRotation = Quaternion.identity;
        if (hanger != null)
        {
            hangerMesh.parent = hanger.transform;
            hangerMesh.localPosition = Vector3.zero;
            hangerMesh.localRotation = Quaternion.identity;
        }

        tractorWheels.SetActive(true);
        trailerWheels.SetActive(true);
        if (hangerWheels != null)
        {
            hangerWheels.SetActive(true);
        }

        tractor.isKinematic = false;
        trailer.isKinematic = false;
        if (hanger != null)
        {
            hanger.isKinematic = false;
        }
        // Collider layers switch only after the bodies are made dynamic.
        SetColliderLayer(Car.DefaultLayer);

        // Bodies carry on with the last velocity given to SetVelocity, so the wreck keeps the
        // truck's momentum.
        tractor.velocity = velocity;
        // The trailer shares the tractor's velocity, while the hanger uses its own.
        trailer.velocity = velocity;
        if (hanger != null)
        {
            hanger.velocity = hangerVelocity;
        }
        if (mCar.wheelFrontLeft != null)
        {
            // The integer Range overload gives whole-degree angles from -20 to 19.
            mCar.wheelFrontLeft.steerAngle = Random.Range(-20, 20);
        }

        if (mCar.wheelFrontRight != null)
        {
            // Each front wheel gets its own random angle, so the two can point different ways.
            mCar.wheelFrontRight.steerAngle = Random.Range(-20, 20);
        }

        if (hangerShadow != null)
        {
            // The shadow is hidden while the hanger moves freely, and OnSpawned shows it again.
            hangerShadow.SetActive(false);
        }
    }
    /// <summary>
    /// Keeps the highest y each body has reached. These values reset to zero on despawn.
    /// </summary>
    public void UpdatePeakAltitude()
    {
        // Each body is checked separately, so a missing one leaves its peak untouched. The values
        // change only when this is called. For example, heights of 3 then 1 leave the peak at 3.
        if (tractor != null)
        {
            mTractorPeakAltitude = Mathf.Max(
                mTractorPeakAltitude,
                tractor.position.y);
        }

        if (trailer != null)
        {
            mTrailerPeakAltitude = Mathf.Max(
                mTrailerPeakAltitude,
                trailer.position.y);
        }

        if (hanger != null)
        {
            mHangerPeakAltitude = Mathf.Max(
                mHangerPeakAltitude,
                hanger.position.y);
        }
    }
}
