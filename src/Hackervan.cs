/*
 * A player van locks onto the car ahead of it in its lane and, after a timed hack, takes over that
 * car's mesh, body, wheels and physics, or only the tractor if the target is a truck. Update runs
 * the whole flow each frame: crash teardown, cancelling on a lane change, marking an in-range
 * target, timing the hack while slowing the van, and calling DoHack when it completes. DoAction,
 * reached by swipe up or double-tap, starts a hack and decides at that moment whether it will
 * succeed. mCarToHack, mHackingInProgress, SavedSpeed and the mNextHckPoss cooldown are shared
 * between these paths. HingeJointProperties copies hinge settings to and from a HingeJoint.
 */
using UnityEngine;
using System.Collections;
/// <summary>
/// Holds six HingeJoint settings by value: CopyFromJoint reads them and SetToJoint writes the same
/// six back, so calling one and then the other moves the settings from one joint to another.
/// </summary>
public struct HingeJointProperties
{
    public Vector3 anchor;
    public Vector3 axis;
    public bool useLimits;
    public JointLimits limits;
    public float breakForce;
    public float breakTorque;

    public void CopyFromJoint(HingeJoint joint)
    {
        anchor = joint.anchor;
        axis = joint.axis;
        useLimits = joint.useLimits;
        limits = joint.limits;
        breakForce = joint.breakForce;
        breakTorque = joint.breakTorque;
    }

    public void SetToJoint(HingeJoint joint)
    {
        joint.anchor = anchor;
        joint.axis = axis;
        joint.useLimits = useLimits;
        joint.limits = limits;
        joint.breakForce = breakForce;
        joint.breakTorque = breakTorque;
    }
}




[RequireComponent(typeof(PlayerCar))]
public class Hackervan : MonoBehaviour
{

    Car mCar;
    PlayerCar mPlayerCar;
    public bool HasHacked;
    /// <summary>
    /// True from a started hack until it succeeds, is cancelled or the van crashes.
    /// </summary>
    bool mHackingInProgress;
    /// <summary>
    /// Seconds since the current hack started; reset to 0 on every frame with no hack running.
    /// </summary>
    float mHackingTime;
    public float timeToHack = 3f;
    public float maxHackingDist = 30f;
    /// <summary>
    /// At start, the gap to the target must exceed this for the hack to succeed (see
    /// successfulHack).
    /// </summary>
    public float minHackingDist = 10f;
    /// <summary>
    /// A running hack completes early once the gap shrinks to this value.
    /// </summary>
    public float hackingDist = 10f;
    public Animator SateliteDish;
    public GameObject ParticleSys;
    /// <summary>
    /// Time.time before which DoAction refuses to start a new hack and Update does not mark a
    /// target.
    /// </summary>
    float mNextHckPoss;
    public GameObject spawnedParticles;
    /// <summary>
    /// Selects the tractor-only branch in DoHack; set in DoAction from whether the target has a
    /// Truck.
    /// </summary>
    bool mTruckHack;
    Car mCarToHack;
    /// <summary>
    /// Camera distance read from PlayerCar in Awake; restored on each frame with no hack running.
    /// </summary>
    float mDefCamDistance;
    public float minSpeedClamping;
    /// <summary>
    /// Van speed when the hack started; restored on cancel, and once after a successful hack.
    /// </summary>
    float SavedSpeed;
    /// <summary>
    /// Keeps the restore to SavedSpeed after a successful hack to a single frame.
    /// </summary>
    bool SpeedReset;
    public GameObject GroundParticleSys;
    GameObject spawnedGroundParticles;
    public AudioSource inRangeEffect;
    public AudioSource progressEffect;
    public AudioSource cancelEffect;
    /// <summary>
    /// Fixed in DoAction when the hack starts; decides whether completion calls DoHack or ends as a
    /// cancellation.
    /// </summary>
    bool successfulHack;
    public Explosion crashExplosion;
    public GameObject BoostPrefab;

    public bool IsHacking { get { return mHackingInProgress; } }




    // Use this for initialization
    void Awake()
    {
        mCar = GetComponent<Car>();
        mPlayerCar = GetComponent<PlayerCar>();
        mDefCamDistance = mPlayerCar.defaultCameraDistance;
        // The action stays unavailable until Update finds a target in range.
        mPlayerCar.hasAction.Value = false;
        // In a test drive the van's mesh stays hidden until Update sees CrateAnimStarted.
        if (MainMenu.hasTestDrive)
        {
            mPlayerCar.car.meshTransform.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Ensures the crash teardown below runs only on the first crashed frame.
    /// </summary>
    bool cleanup = false;
    // Update is called once per frame
    void Update()
    {
        if (MainMenu.CrateAnimStarted)
        {
            mPlayerCar.car.meshTransform.gameObject.SetActive(true);
        }

        // Once crashed, every later frame returns here, so no targeting, hacking or speed changes
        // happen.
        if (mCar.HasCrashed)
        {
            if(!cleanup)
            {
                if(spawnedParticles != null)
                    Destroy(spawnedParticles);

                if(spawnedGroundParticles != null)
                    Destroy(spawnedGroundParticles);

                mHackingInProgress = false;
                if(progressEffect != null)
                    progressEffect.Stop();

                cleanup = true;
            }

            return;
        }

        // A lane change before a successful hack cancels everything: speed is restored only if a
        // hack was running, the particles go, the cancel sound plays if a target was marked and no
        // other sound is playing, and the action is switched off.
        if (!HasHacked && mCar.ChangingLane != 0 && !mCar.HasCrashed)
        {
            if (mHackingInProgress)
            {
                Debug.Log("Hacking cancelled");
                cancelEffect.Play();
                progressEffect.Stop();
                mCar.speed = SavedSpeed;
                Debug.Log("mCar.speed set to:" + SavedSpeed);
            }
            mHackingInProgress = false;

            if (spawnedParticles != null)
                Destroy(spawnedParticles);


            if (spawnedGroundParticles != null)
                Destroy(spawnedGroundParticles);

            if (mCarToHack != null && !cancelEffect.isPlaying && !inRangeEffect.isPlaying)
            {
                cancelEffect.Play();
            }
            mCarToHack = null;


            mPlayerCar.hasAction.Value = false;




        }

        if (GameSceneManager.GameStarted && mCar.Autobahn != null && !HasHacked)
        {
            Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
            Car nextCar = null;
            if (lane != null)
            {
                nextCar = lane.GetNextCar(mCar.BahnPosition);
            }

            // Gap is measured from the van's front: van at 100 with length 6 and next car at 130
            // gives 130 - 100 - 3 = 27, within the default maxHackingDist of 30. The cooldown must
            // also be over.
            if (nextCar != null && nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2f <= maxHackingDist && mNextHckPoss <= Time.time)
            {
                bool isNewTarget = (nextCar != mCarToHack) && (mNextHckPoss <= Time.time);



                // When a sound is still playing, mCarToHack is left unchanged, so the same car
                // counts as new again on a later frame and is marked then.
                if (isNewTarget && !cancelEffect.isPlaying && !inRangeEffect.isPlaying)
                {
                    inRangeEffect.Play();
                    mCarToHack = nextCar;
                    mPlayerCar.hasAction.Value = true;

                    // One ground marker is created and then reused for every later target.
                    if (spawnedGroundParticles == null)
                    {
                        spawnedGroundParticles = Instantiate(GroundParticleSys);
                    }
                    GroundEffect gEffect = spawnedGroundParticles.GetComponent<GroundEffect>();

                    // On a truck the marker follows the tractor mesh with its own offset; any
                    // other car's marker follows its mesh.
                    if (nextCar.meshTransform != null)
                    {
                        Truck truck = nextCar.GetComponent<Truck>();
                        if (truck != null)
                        {
                            gEffect.toFollow = truck.tractorMesh;
                            gEffect.offset = new Vector3(0f, -1.95f, 1.5f);
                        }
                        else
                        {
                            gEffect.toFollow = nextCar.meshTransform;
                            gEffect.offset = new Vector3(0f, 0.1f, 0f);
                        }
                        spawnedGroundParticles.SetActive(true);
                    }

                }
            }
            else
            {
                // Out of range with no hack running, the marker is hidden but kept for reuse.
                if (!mHackingInProgress && spawnedGroundParticles != null)
                    spawnedGroundParticles.SetActive(false);
            }
        }





        if (mHackingInProgress && !HasHacked)
        {

            mHackingTime += Time.deltaTime;
            // Target length is clamped to at least 10, so with target length 8 at 25 ahead the
            // camera target becomes mDefCamDistance - 10 + 25.
            float longestCar = mCarToHack.length;
            if (longestCar < 10)
                longestCar = 10;
            mPlayerCar.cameraTargetDistance = mDefCamDistance - longestCar + (mCarToHack.BahnPosition - mCar.BahnPosition);

            // Completes when the van is within hackingDist or after timeToHack seconds. DoHack
            // runs only if successfulHack, which was fixed when the hack started; otherwise the
            // hack ends there as a cancelled one.
            if (mCarToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2f <= hackingDist || mHackingTime > timeToHack)
            {

                if (successfulHack)
                {
                    DoHack();
                }
                else
                {
                    // A hack that will not succeed never slowed the van (the lerp below needs
                    // successfulHack), so no speed restore is needed here.
                    mHackingInProgress = false;
                    progressEffect.Stop();
                    cancelEffect.Play();
                    if (spawnedParticles != null)
                        Destroy(spawnedParticles);
                }

            }

            // Mathf.Lerp clamps its factor to 0..1: with timeToHack 3, after 1.5 s the speed is
            // halfway between SavedSpeed and minSpeedClamping, and it stays at minSpeedClamping
            // after 3 s.
            if (successfulHack)
                mCar.speed = Mathf.Lerp(SavedSpeed, minSpeedClamping, mHackingTime / timeToHack);
        }
        else
        {
            mPlayerCar.defaultCameraDistance = mDefCamDistance;
            mHackingTime = 0f;
        }

        // Before success the dish animator mirrors the hack state; after success SavedSpeed is
        // restored once.
        if (!HasHacked)
        {
            SateliteDish.SetBool("HackingInProgress", mHackingInProgress);
        }
        else
        {
            if (!SpeedReset)
            {
                mCar.speed = SavedSpeed;
                SpeedReset = true;
            }
        }
    }

    /// <summary>
    /// Starts the new body and wheels one frame later, after the Destroy calls on the old mesh,
    /// body and wheels have taken effect.
    /// </summary>
    IEnumerator WaitAndStartBody()
    {
        yield return null;
        mCar.StartBodyAndWheels();
    }

    /// <summary>
    /// Replaces the van's mesh, body, wheels and rigidbody settings with clones taken from
    /// mCarToHack, then despawns the target, sets the camera distance and marks the hack done;
    /// returns at once if already hacked.
    /// </summary>
    void DoHack()
    {
        if (HasHacked)
            return;

        Debug.Log("Hacked");

        // spawnedParticles is parented under the target's mesh, so it is removed immediately to
        // keep it out of the mesh clone made below.
        if (spawnedParticles != null)
            DestroyImmediate(spawnedParticles);

        if (spawnedGroundParticles != null)
            DestroyImmediate(spawnedGroundParticles);

        if (!mTruckHack)
        {
            mCar.BahnPosition = mCarToHack.BahnPosition;

            // The shadow is looked up by name inside the cloned mesh; a second clone of the whole
            // target Car supplies body, wheels, carInfo and physics values.
            Transform mMeshTransform = Instantiate(mCarToHack.meshTransform);
            mCar.shadow = mMeshTransform.FindChild(mCarToHack.shadow.name);
            Destroy(mCar.meshTransform.gameObject);
            Destroy(mCar.body.gameObject);
            Destroy(mCar.wheels.gameObject);
            Car carSKin = Instantiate(mCarToHack);
            mCar.transform.position = mCarToHack.transform.position;
            mCar.transform.rotation = mCarToHack.transform.rotation;
            mCar.meshTransform = mMeshTransform;
            mCar.carInfo = carSKin.carInfo;
            mCar.body = carSKin.body;
            // Body and wheels are moved under the van at zero local offset, which also keeps them
            // alive when the clone is destroyed below.
            mCar.body.transform.parent = mCar.transform;
            mCar.body.transform.localPosition = Vector3.zero;
            mCar.body.transform.localRotation = Quaternion.identity;
            mCar.wheels = carSKin.wheels;
            mCar.wheels.transform.parent = mCar.transform;
            mCar.wheels.transform.localPosition = Vector3.zero;
            mCar.wheels.transform.localRotation = Quaternion.identity;
            mCar.wheelFrontLeft = carSKin.wheelFrontLeft;
            mCar.wheelFrontRight = carSKin.wheelFrontRight;
            mCar.wheelBackLeft = carSKin.wheelBackLeft;
            mCar.wheelBackRight = carSKin.wheelBackRight;
            mCar.GetComponent<Rigidbody>().mass = carSKin.bodyProperties.mass;
            mCar.GetComponent<Rigidbody>().drag = carSKin.bodyProperties.drag;
            mCar.GetComponent<Rigidbody>().angularDrag = carSKin.bodyProperties.angularDrag;

            StartCoroutine(WaitAndStartBody());


            // The ability component follows actualCarType. AddComponent runs Awake at once, before
            // the fields are assigned, so Awake is called again after the siren, honk and lights
            // are found by child name under the new mesh.
            if (carSKin.actualCarType == "CopCar")
            {
                CopCar cC = gameObject.AddComponent<CopCar>();


                cC.siren = mCar.meshTransform.Find("Siren").GetComponent<AudioSource>();
                cC.honk = mCar.meshTransform.Find("Honk").GetComponent<AudioSource>();

                cC.h1 = cC.siren.transform.Find("H1").gameObject;
                cC.h2 = cC.siren.transform.Find("H2").gameObject;
                cC.h3 = cC.siren.transform.Find("H3").gameObject;
                cC.h4 = cC.siren.transform.Find("H4").gameObject;
                cC.h5 = cC.siren.transform.Find("H5").gameObject;

                cC.duration = 0.1f;

                cC.Awake();
            }
            else if (carSKin.actualCarType == "Pickup")
            {
                Pickup p = gameObject.AddComponent<Pickup>();
                p.crashExplosion = crashExplosion;

                // Pickup and the boost cars switch the action back on; CopCar does not.
                mPlayerCar.hasAction.Value = true;
            }
            else if (carSKin.actualCarType == "Cubara" || carSKin.actualCarType == "Atilog" || carSKin.actualCarType == "Liga")
            {
                // Boost parts are cloned from BoostPrefab and placed under the new mesh; the smoke
                // keeps the prefab's local pose, read before cloning.
                CarBoost cB = gameObject.AddComponent<CarBoost>();
                CarBoost boost = BoostPrefab.GetComponent<CarBoost>();

                cB.crashExplosion = boost.crashExplosion;

                cB.nitroAudio = Instantiate(boost.nitroAudio);
                cB.nitroAudio.transform.SetParent(mCar.meshTransform);
                cB.nitroAudio.transform.localPosition = Vector3.zero;
                cB.nitroAudio.transform.localRotation = Quaternion.identity;

                Vector3 nPos = boost.nitroSmoke.transform.localPosition;
                Quaternion nRot = boost.nitroSmoke.transform.localRotation;
                cB.nitroSmoke = Instantiate(boost.nitroSmoke);
                cB.nitroSmoke.transform.SetParent(mCar.meshTransform);
                cB.nitroSmoke.transform.localPosition = nPos;
                cB.nitroSmoke.transform.localRotation = nRot;

                cB.nitroTrail = Instantiate(boost.nitroTrail);
                cB.nitroTrail.transform.SetParent(mCar.meshTransform);
                cB.nitroTrail.transform.localPosition = Vector3.zero;
                cB.nitroTrail.transform.localRotation = Quaternion.identity;

                cB.Awake();
                mPlayerCar.hasAction.Value = true;
            }


            carSKin.meshTransform = null;
            DestroyImmediate(carSKin.gameObject);

            // The target leaves its lane and despawns, so only the van remains at its
            // BahnPosition.
            mCarToHack.RemoveLaneEntry();
            mCarToHack.DespawnCar();
        }
        else
        {

            // Truck branch: the van takes only the tractor, placed at the target tractor's pose,
            // with body and wheels at a fixed local offset.
            mCar.BahnPosition = mCarToHack.BahnPosition;

            Transform mMeshTransform = Instantiate(mCarToHack.meshTransform);
            // The full cloned mesh is handed to WaitAndDoTracktorHackStuff, which destroys it one
            // frame later.
            Transform tractorOnly = mMeshTransform.FindChild("TractorMesh");
            mCar.shadow = mMeshTransform.FindChild(mCarToHack.shadow.name);
            Destroy(mCar.meshTransform.gameObject);
            Destroy(mCar.body.gameObject);
            Destroy(mCar.wheels.gameObject);
            Car carSKin = Instantiate(mCarToHack);
            mCar.transform.position = mCarToHack.GetComponent<Truck>().tractor.transform.position;
            mCar.transform.rotation = mCarToHack.GetComponent<Truck>().tractor.transform.rotation;
            Truck t = carSKin.GetComponent<Truck>();
            if (t == null)
            {
                Debug.Log("No Truck coomponent on Truck Object");
                return;
            }

            mCar.meshTransform = tractorOnly;
            mCar.body = t.tractorColliders;
            mCar.body.transform.parent = mCar.transform;
            mCar.body.transform.localPosition = new Vector3(0, 1.96f, -3.5f);
            mCar.body.transform.localRotation = Quaternion.identity;

            mCar.carInfo = carSKin.carInfo;

            mCar.wheels = t.tractorWheels;
            mCar.wheels.transform.parent = mCar.transform;
            mCar.wheels.transform.localPosition = new Vector3(0, 1.96f, -3.5f);
            mCar.wheels.transform.localRotation = Quaternion.identity;

            mCar.wheelFrontLeft = carSKin.wheelFrontLeft;
            mCar.wheelFrontRight = carSKin.wheelFrontRight;
            mCar.wheelBackLeft = carSKin.wheelBackLeft;
            mCar.wheelBackRight = carSKin.wheelBackRight;

            // Unlike the car branch, the tractor's mass and drag also go into bodyProperties.
            mCar.GetComponent<Rigidbody>().mass = t.tractor.mass;
            mCar.GetComponent<Rigidbody>().drag = t.tractor.drag;
            mCar.GetComponent<Rigidbody>().angularDrag = t.tractor.angularDrag;

            mCar.bodyProperties.mass = t.tractor.mass;
            mCar.bodyProperties.drag = t.tractor.drag;
            mCar.bodyProperties.angularDrag = t.tractor.angularDrag;

            StartCoroutine(WaitAndStartBody());
            StartCoroutine(WaitAndDoTracktorHackStuff(mMeshTransform));

            // The trailer is unparented so it survives destroying the clone below; it becomes a
            // dynamic body at 90% of the van's velocity, is tagged Decor for one second and then
            // Car, and receives OnCrashed with the van as argument.
            if (t.trailer != null)
            {
                t.trailerMesh.transform.parent = t.trailer.transform;
                t.trailer.transform.parent = null;


                t.trailer.GetComponent<CarBodyDelegate>().enabled = false;
                t.trailer.isKinematic = false;
                t.trailer.velocity = mCar.Velocity * 0.9f;
                Hackervan.SetLayerRecursively(t.trailer.gameObject, 0);
                Hackervan.SetTagRecursively(t.trailer.gameObject, "Decor");
                StartCoroutine(WaitAndSetTag(1f, t.trailer.gameObject, "Car"));
                t.trailer.BroadcastMessage("OnCrashed", mCar, SendMessageOptions.DontRequireReceiver);
                t.trailer = null;
                t.trailerColliders = null;
                t.trailerMesh = null;
                t.trailerWheels = null;
            }

            // The hanger is freed the same way at 70% of the van's velocity, without the OnCrashed
            // broadcast.
            if (t.hanger != null)
            {
                t.hangerMesh.transform.parent = t.hanger.transform;
                t.hanger.transform.parent = null;


                t.hanger.GetComponent<CarBodyDelegate>().enabled = false;
                t.hanger.isKinematic = false;
                t.hanger.velocity = mCar.Velocity * 0.7f;
                Hackervan.SetLayerRecursively(t.hanger.gameObject, 0);
                Hackervan.SetTagRecursively(t.hanger.gameObject, "Decor");
                StartCoroutine(WaitAndSetTag(1f, t.hanger.gameObject, "Car"));



                t.hanger = null;
                t.hangerColliders = null;
                t.hangerConnector = null;
                t.hangerMesh = null;
                t.hangerShadow = null;
                t.hangerWheels = null;
            }


            DestroyImmediate(carSKin.gameObject);

            mCarToHack.RemoveLaneEntry();
            mCarToHack.DespawnCar();
        }

        // Camera height is dropped before measuring, so only the horizontal offset counts; the
        // result is stored negated.
        Vector3 aPos = Autobahn.Instance.cameraObj.transform.position;
        aPos.y = 0;
        float distanceToHackedCar = (mCar.transform.position - aPos).magnitude; //Die Auto-Skin ist identisch groß, also bleibt die Distanz gleich.
        mPlayerCar.cameraDistance = -distanceToHackedCar;
        // With HasHacked set, Update restores SavedSpeed once and all hacking paths stop.
        HasHacked = true;
        mHackingInProgress = false;
        progressEffect.Stop();
    }

    /// <summary>
    /// After one frame: re-centres the "Tractor" child of the new mesh, removes the named vortex
    /// effect child if present, and destroys the passed transform.
    /// </summary>
    IEnumerator WaitAndDoTracktorHackStuff(Transform toDestroy)
    {
        yield return null;
        Transform tractorObj = mCar.meshTransform.FindChild("Tractor");
        if (tractorObj != null)
        {
            tractorObj.transform.localPosition = Vector3.zero;
        }
        Transform findTornado = mCar.meshTransform.FindChild("CFXM3_VortexTornado (Blue)(Clone)");
        if (findTornado != null)
        {
            Destroy(findTornado.gameObject);
        }
        if (toDestroy != null)
        {
            Destroy(toDestroy.gameObject);
        }
    }

    /// <summary>
    /// Waits timeToWait seconds, then retags the object and all its children.
    /// </summary>
    public static IEnumerator WaitAndSetTag(float timeToWait, GameObject setTagTo, string tag)
    {
        yield return new WaitForSeconds(timeToWait);
        SetTagRecursively(setTagTo, tag);
    }

    /// <summary>
    /// GetComponentsInChildren with true includes the root and inactive children, so every object
    /// in the hierarchy changes.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    public static void SetTagRecursively(GameObject go, string tag)
    {
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.tag = tag;
        }
    }

    void OnSwipeUp()
    {
        Debug.Log("Hacking started");
        DoAction();
    }

    /// <summary>
    /// Both swipe-up and double-tap end here. It is blocked after a success, during a hack and while
    /// the cooldown runs.
    /// </summary>
    void DoAction()
    {

        if (HasHacked || mHackingInProgress)
            return;

        if (mNextHckPoss > Time.time)
        {
            Debug.Log("Hacking on CD");
            return;
        }
        // Same lane lookup and gap test as in Update.
        Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
        Car nextCar = null;
        if (lane != null)
        {
            nextCar = lane.GetNextCar(mCar.BahnPosition);
        }
        if (nextCar != null && nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2f <= maxHackingDist)
        {
            // The cooldown runs from the start of the hack: with timeToHack 3 the next hack can
            // begin at the earliest 3 s after this one started.
            SavedSpeed = mCar.speed;
            mCarToHack = nextCar;
            mHackingInProgress = true;
            progressEffect.Play();
            mNextHckPoss = Time.time + timeToHack;
            spawnedParticles = Instantiate(ParticleSys);
            // Progress particles sit over a car's mesh, or over a truck's tractor mesh with an
            // extra forward offset; this choice also sets mTruckHack.
            if (nextCar.GetComponent<Truck>() == null)
            {
                spawnedParticles.transform.SetParent(nextCar.meshTransform);
                spawnedParticles.transform.localPosition = new Vector3(0f, 1.5f, 0f);
                mTruckHack = false;
            }
            else
            {
                spawnedParticles.transform.SetParent(nextCar.GetComponent<Truck>().tractorMesh.transform);
                spawnedParticles.transform.localPosition = new Vector3(0f, 1.5f, 1.3f);
                mTruckHack = true;
            }
            spawnedParticles.transform.localScale = Vector3.one;
            spawnedParticles.transform.localRotation = Quaternion.Euler(new Vector3(270f, 0f, 0f));
            spawnedParticles.SetActive(true);
            // Example: a gap of 27 with minHackingDist 10 in lane 1 succeeds; a gap of 8, or any
            // gap in lane 0, runs the timer but ends as a cancellation.
            successfulHack = (nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2f) > minHackingDist && mCar.Lane > 0;
        }
        else if (nextCar != null)
            Debug.Log("Abstand: " + (nextCar.BahnPosition - mCar.BahnPosition));
        else
        {
            Debug.Log("Kein Auto vor dir");
        }
    }

    void HandleDoubleTap()
    {
        Debug.Log("Hacking started");
        DoAction();
    }
}
