/*
 * Runs the hijack power-up: the player car targets the next car ahead in its own lane, runs a
 * timed takeover, and on success takes over copies of that car's mesh, body, wheels and physics,
 * then despawns the original. Update drives it every frame. It cleans up once after a crash,
 * cancels targeting or a takeover on a lane change, shows in-range feedback with a short warmup
 * fill of mCooldown, and advances an active takeover toward DoHack. DoAction is reached from keys,
 * pad buttons, OnSwipeUp or HandleDoubleTap; it starts the takeover and fixes whether it can
 * succeed. AddToCar must run before the first Update, which dereferences mCar and mPlayerCar, and
 * HasHacked makes the power-up single use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using InControl;

public class  PowerUpHijack : MonoBehaviour, IPowerUp
{

    /// <summary>
    /// Seconds a takeover may run before it ends. It is also the length of the progress fill, the
    /// span over which the car slows to minSpeedClamping, and the wait before DoAction accepts
    /// another start.
    /// </summary>
    public float timeToHack = 3.0f;
	/// <summary>
	/// Largest gap at which a car ahead can be targeted or a takeover started. The gap is the
	/// target's BahnPosition minus the player's BahnPosition minus half the player's length.
	/// </summary>
	public float maxHackingDist = 30.0f;

    /// <summary>
    /// A takeover can only succeed if the gap exceeds this at the moment it starts.
    /// </summary>
    public float minHackingDist = 10.0f;

	/// <summary>
	/// During a takeover, a gap at or below this ends it before timeToHack has elapsed.
	/// </summary>
	public float hackingDist = 10.0f;

    private Car mCar;
    private PlayerCar mPlayerCar;
    /// <summary>
    /// Progress value read through GetCooldown. It starts at 1, is zeroed by AddToCar and
    /// ResetCooldown, and is filled from 0 by LoadHacking.
    /// </summary>
    private ReactiveProperty<float> mCooldown = new ReactiveProperty<float>(1.0f);

    /// <summary>
    /// Set by DoHack. Once it is true, targeting, DoAction and the takeover logic all stop.
    /// </summary>
    public bool HasHacked = false;
    private bool mHackingInProgress = false;
    public bool IsHacking
    {
        get { return mHackingInProgress; }
    }

    private float mHackingTime = 0.0f;
    public GameObject ParticleSys;
    /// <summary>
    /// Time.time before which DoAction refuses to start a new takeover. It is set to the start time
    /// plus timeToHack.
    /// </summary>
    private float mNextHckPoss = 0.0f;
    private GameObject spawnedParticles = null;
    /// <summary>
    /// Set in DoAction from whether the target has a Truck component. It selects which branch
    /// DoHack takes.
    /// </summary>
    private bool mTruckHack = false;

    private Car mCarToHack;
    /// <summary>
    /// The player's defaultCameraDistance captured in AddToCar. It is the base of the camera
    /// distance during a takeover and is written back while none runs.
    /// </summary>
    private float mDefCamDistance;
    public float minSpeedClamping;

    /// <summary>
    /// Player speed when the takeover started. It is restored when a lane change cancels the
    /// takeover, and once after a hack.
    /// </summary>
    private float SavedSpeed;
    private bool SpeedReset = false;

    public GameObject GroundParticleSys;
    private GameObject spawnedGroundParticles = null;

    public AudioSource inRangeEffect;
    public AudioSource progressEffect;
    public AudioSource cancelEffect;

    private bool successfulHack;

    /// <summary>
    /// Makes the crash cleanup in Update run only once.
    /// </summary>
    private bool cleanup = false;

    /// <summary>
    /// The last started LoadHacking coroutine, kept so ResetCooldown can stop it.
    /// </summary>
    private IEnumerator powerUpAnim = null;

    /// <summary>
    /// True once the short in-range fill has been started for the current target. It is cleared
    /// when a different car becomes the target, so that car gets its own fill.
    /// </summary>
    private bool warmupDone = false;

    /// <summary>
    /// Binds the power-up to the player car and sets hasAction, which DoHack clears again after a
    /// takeover.
    /// </summary>
    public void AddToCar(Car c, PlayerCar p, Rigidbody r)
    {
        mCar = c;
        mPlayerCar = p;
        mDefCamDistance = mPlayerCar.defaultCameraDistance;
        mPlayerCar.hasAction.Value = true;
        mCooldown.Value = 0.0f;
    }

    /// <summary>
    /// Stops the fill coroutine and zeroes progress. Before any fill has started this does nothing,
    /// so mCooldown keeps its value.
    /// </summary>
    private void ResetCooldown()
    {
        if (powerUpAnim != null)
        {
            StopCoroutine(powerUpAnim);
            mCooldown.Value = 0;
        }
    }

    void Update()
    {
        if (MainMenu.CrateAnimStarted)
        {
            mPlayerCar.car.meshTransform.gameObject.SetActive(true);
        }
        // After a crash, the particles are removed and the takeover is stopped once. Every later
        // frame returns here, so nothing else in Update runs, input handling included.
        if (mCar.HasCrashed)
        {
            if (!cleanup)
            {
                if (spawnedParticles != null)
                {
                    Destroy(spawnedParticles);
                }
                if (spawnedGroundParticles != null)
                {
                    Destroy(spawnedGroundParticles);
                }
                mHackingInProgress = false;
                progressEffect.Stop();
                cleanup = true;
            }

            return;
        }

        // A lane change cancels everything: an active takeover plays the cancel sound and gets its
        // saved speed back, the particles go, and the target is dropped so the next car in range
        // counts as new.
        if (!HasHacked && mCar.ChangingLane != 0 && !mCar.HasCrashed)
        {
            if (mHackingInProgress)
            {
                cancelEffect.Play();
                if (progressEffect.isPlaying)
                {
                    progressEffect.Stop();
                }
                mCar.speed = SavedSpeed;
                ResetCooldown();

            }
            mHackingInProgress = false;
            if (spawnedParticles != null)
            {
                Destroy(spawnedParticles);
            }
            if (spawnedGroundParticles != null)
            {
                Destroy(spawnedGroundParticles);
            }

            // The cancel sound plays only if neither cue is already playing, so a cancelled
            // takeover, which already played it above, does not play it twice.
            if (mCarToHack != null && !cancelEffect.isPlaying && !inRangeEffect.isPlaying)
            {
                cancelEffect.Play();
            }
            mCarToHack = null;
            ResetCooldown();
        }

        // Targeting feedback runs only before a hack, while the game is running and the car is on
        // a road.
        if (GameSceneManager.GameStarted && mCar.Autobahn != null && !HasHacked)
        {
            var lane = mCar.Autobahn.GetLane(mCar.Lane);

            Car nextCar = null;
            if (lane != null)
            {
                nextCar = lane.GetNextCar(mCar.BahnPosition);
            }

            // This is the same gap as in DoAction. A target at 140 and a player at 120 with length
            // 4 give 140 - 120 - 2 = 18, which is within the default of 30.
            if (nextCar != null && nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2 <= (maxHackingDist) && mNextHckPoss <= Time.time)
            {
                bool canHack = mNextHckPoss <= Time.time;
                var carIsNew = nextCar != mCarToHack;

                if (canHack)
                {
                    // A new target restarts the warmup, so the 0.5 second fill plays again for it
                    // and replaces any running fill.
                    if (carIsNew && warmupDone){
                        warmupDone = false;
                    }


                    if (carIsNew && !inRangeEffect.isPlaying && !cancelEffect.isPlaying)
                    {
                        inRangeEffect.Play();
                    }

                    if (!warmupDone)
                    {
                        ResetCooldown();
                        powerUpAnim = LoadHacking(0.5f);
                        StartCoroutine(powerUpAnim);
                        warmupDone = true;
                    }
                    mCarToHack = nextCar;
                
                    // The ground marker is created once and then reused. Going out of range hides
                    // it; only a cancel, a crash or a hack destroys it.
                    if (spawnedGroundParticles == null)
                    {
                        spawnedGroundParticles = Instantiate(GroundParticleSys);
                    }
                    GroundEffect groundEffect = spawnedGroundParticles.GetComponent<GroundEffect>();

                
                    // If the target has no mesh, the marker is left as it was. Trucks get it on
                    // the tractor mesh with their own offset, other cars on their mesh.
                    if (nextCar.meshTransform != null)
                    {
                        Truck truck = nextCar.GetComponent<Truck>();
                        if (truck != null)
                        {
                            groundEffect.toFollow = truck.tractorMesh;
                            groundEffect.offset = new Vector3(0, -1.95f, 1.5f);
                        }
                        else
                        {
                            groundEffect.toFollow = nextCar.meshTransform;
                            groundEffect.offset = new Vector3(0, 0.1f, 0);
                        }
                        spawnedGroundParticles.SetActive(true);
                    }
                }
                else
                {
                    ResetCooldown();
                }
            }
            else if (!mHackingInProgress)
            {
				ResetCooldown();
                if (spawnedGroundParticles != null)
                {
                    spawnedGroundParticles.SetActive(false);
                }
            }
        }

   
        // An active takeover sets the camera target distance from the target's length, floored at
        // 10, and the gap along the road. With a default distance of 20, a target of length 4
        // (raised to 10) and a gap of 25, the result is 20 - 10 + 25 = 35.
        if (mHackingInProgress && !HasHacked)
        {
            mHackingTime += Time.deltaTime;
            float length = mCarToHack.length;
            if (length < 10)
                length = 10;
            mPlayerCar.cameraTargetDistance = (mDefCamDistance - length) + (mCarToHack.BahnPosition - mCar.BahnPosition);

            // Finishes when close enough or after timeToHack seconds, but only if successfulHack
            // was set when the takeover started; otherwise the takeover ends there as a cancelled
            // one.
            if ((mCarToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2 <= hackingDist || mHackingTime > timeToHack))
            {
                if (successfulHack)
                {
                    DoHack();
				}
                else
                {
                    mHackingInProgress = false;
                    progressEffect.Stop();
                    cancelEffect.Play();
                    if (spawnedParticles != null)
                        Destroy(spawnedParticles);
                }
            }

            // Speed eases from SavedSpeed to minSpeedClamping as mHackingTime runs up to
            // timeToHack; at 1.5 of 3 seconds it is halfway. Mathf.Lerp clamps its factor, so the
            // speed stays at minSpeedClamping after that.
            if(successfulHack){
                mCar.speed = Mathf.Lerp(SavedSpeed, minSpeedClamping, mHackingTime / timeToHack);
            }
        }
        else
        {
            // With no takeover running, the default camera distance is written back every frame
            // and the takeover timer is reset.
            mPlayerCar.defaultCameraDistance = mDefCamDistance;
            mHackingTime = 0.0f;
        }

        // After a hack, the speed saved at the takeover start is restored once. SpeedReset keeps
        // this from overwriting later speed changes.
        if (HasHacked && !SpeedReset)
        {
            mCar.speed = SavedSpeed;
            SpeedReset = true;
        }

        // M works on every platform; Up arrow and the pad's Action1 and Action3 work only when
        // GamePlatform.IsTV. No input is handled while the game is paused.
        if ((Input.GetKeyDown(KeyCode.M) || (Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed) && GamePlatform.IsTV) && !GameSceneManager.Paused)
        {
            DoAction();
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so waiting one frame lets StartBodyAndWheels
    /// run after the old body and wheels are gone.
    /// </summary>
    IEnumerator WaitAndStartBody()
    {
        yield return null;
        mCar.StartBodyAndWheels();
    }

    /// <summary>
    /// Completes the takeover: the player car takes the target's road position, transform, a mesh
    /// copy, body, wheels and physics values, and the target is removed from its lane and
    /// despawned. Parts are lifted from a temporary clone, tmpCar, and reparented under the player
    /// car before the clone is destroyed.
    /// </summary>
    private void DoHack () {

        if (HasHacked)
        {
            return;
        }

        Debug.Log("Hacked");

        if (spawnedParticles != null)
        {
            GameObject.DestroyImmediate(spawnedParticles);
        }

        if (spawnedGroundParticles != null)
        {
            GameObject.DestroyImmediate(spawnedGroundParticles);
        }

        // Ordinary car: the player's old mesh, body and wheels are destroyed and replaced. The
        // shadow is looked up by name in the mesh copy.
        if (!mTruckHack)
        {
            mCar.BahnPosition = mCarToHack.BahnPosition;
            Transform meshCopy = GameObject.Instantiate(mCarToHack.meshTransform);
            if (mCarToHack.shadow != null)
            {
                mCar.shadow = meshCopy.FindChild(mCarToHack.shadow.name);
            }
            GameObject.Destroy(mCar.meshTransform.gameObject);
            GameObject.Destroy(mCar.body.gameObject);
            GameObject.Destroy(mCar.wheels.gameObject);
            mCar.ReplacePowerUp(null, mPlayerCar);
            
            Car tmpCar = GameObject.Instantiate(mCarToHack);
            mCar.transform.position = mCarToHack.transform.position;
            mCar.transform.rotation = mCarToHack.transform.rotation;
            if (mCarToHack.wheelMeshes != null)
            {
                mCar.wheelMeshes = mCarToHack.wheelMeshes;
            }
            mCar.meshTransform = meshCopy;
            mCar.carInfo = tmpCar.carInfo;
            mCar.body = tmpCar.body;
            // Reparenting the clone's body and wheels under the player car with a zeroed local
            // transform keeps them alive when the clone is destroyed below.
            mCar.body.transform.parent = mCar.transform;
            mCar.body.transform.localPosition = Vector3.zero;
            mCar.body.transform.localRotation = Quaternion.identity;
            mCar.wheels = tmpCar.wheels;
            mCar.wheels.transform.parent = mCar.transform;
            mCar.wheels.transform.localPosition = Vector3.zero;
            mCar.wheels.transform.localRotation = Quaternion.identity;

            mCar.wheelFrontLeft = tmpCar.wheelFrontLeft;
            mCar.wheelFrontRight = tmpCar.wheelFrontRight;
            mCar.wheelBackLeft = tmpCar.wheelBackLeft;
            mCar.wheelBackRight = tmpCar.wheelBackRight;
            // Rigidbody values come from the clone's bodyProperties.
            mCar.GetComponent<Rigidbody>().mass = tmpCar.bodyProperties.mass;
            mCar.GetComponent<Rigidbody>().drag = tmpCar.bodyProperties.drag;
            mCar.GetComponent<Rigidbody>().angularDrag = tmpCar.bodyProperties.angularDrag;
           
            StartCoroutine(WaitAndStartBody());
            // Taking over a CandyCopCar gives the player the magnet power-up.
            if (mCarToHack.gameObject.GetComponent<CandyCopCar>() != null) {
                mCar.ReplacePowerUp(SingletonDataObject<GameDataManager>.Active.PowerUps.GetObject("magnet"), mPlayerCar);
            }

            tmpCar.meshTransform = null;
            DestroyImmediate(tmpCar.gameObject);
            mCarToHack.RemoveLaneEntry();
            mCarToHack.DespawnCar();

        }
        else
        {
            // Truck: the player becomes only the tractor. Its mesh is the TractorMesh child of the
            // copy, and its body and wheels are the clone's tractor parts, placed at a fixed local
            // offset.
            mCar.BahnPosition = mCarToHack.BahnPosition;
            Transform meshCopy = GameObject.Instantiate(mCarToHack.meshTransform);
            Transform tractorMesh = meshCopy.FindChild("TractorMesh");
            mCar.shadow = meshCopy.FindChild(mCarToHack.shadow.name);
            GameObject.Destroy(mCar.meshTransform.gameObject);
            GameObject.Destroy(mCar.body.gameObject);
            GameObject.Destroy(mCar.wheels.gameObject);

            
            Car tmpCar = GameObject.Instantiate(mCarToHack);
            mCar.transform.position = mCarToHack.GetComponent<Truck>().tractor.transform.position;
            mCar.transform.rotation = mCarToHack.GetComponent<Truck>().tractor.transform.rotation;

            Truck truck = tmpCar.GetComponent<Truck>();
            if (truck == null)
            {
                Debug.Log("No Truck coomponent on Truck Object");
                return;
            }
            mCar.meshTransform = tractorMesh;
            mCar.body = truck.tractorColliders;
            mCar.body.transform.parent = mCar.transform;
            mCar.body.transform.localPosition = new Vector3(0, 1.96f, -3.5f);
            mCar.body.transform.localRotation = Quaternion.identity;
            mCar.carInfo = tmpCar.carInfo;
            mCar.wheels = truck.tractorWheels;
            mCar.wheels.transform.parent = mCar.transform;
            mCar.wheels.transform.localPosition = new Vector3(0, 1.96f, -3.5f);
            mCar.wheels.transform.localRotation = Quaternion.identity;

            mCar.wheelFrontLeft = tmpCar.wheelFrontLeft;
            mCar.wheelFrontRight = tmpCar.wheelFrontRight;
            mCar.wheelBackLeft = tmpCar.wheelBackLeft;
            mCar.wheelBackRight = tmpCar.wheelBackRight;
            mCar.GetComponent<Rigidbody>().mass = truck.tractor.mass;
            mCar.GetComponent<Rigidbody>().drag = truck.tractor.drag;
            mCar.GetComponent<Rigidbody>().angularDrag = truck.tractor.angularDrag;
            // Unlike the car branch, bodyProperties is overwritten here as well, with the
            // tractor's values.
            mCar.bodyProperties.mass = truck.tractor.mass;
            mCar.bodyProperties.drag = truck.tractor.drag;
            mCar.bodyProperties.angularDrag = truck.tractor.angularDrag;;
            StartCoroutine(WaitAndStartBody());
            StartCoroutine(WaitAndDoTracktorHackStuff(meshCopy));

            // The trailer becomes a free physics body moving at 90% of the player's velocity. It
            // is put on layer 0 and tagged Decor, tagged Car again after one second, and sent
            // OnCrashed. Unparenting it keeps it alive when the clone is destroyed.
            if (truck.trailer != null)
            {
                    truck.trailerMesh.transform.parent = truck.trailer.transform;
                truck.trailer.transform.parent = null;
                truck.trailer.GetComponent<CarBodyDelegate>().enabled = false;
                truck.trailer.isKinematic = false;
                truck.trailer.velocity = this.mCar.Velocity * 0.9f;
                
               
                SetLayerRecursively(truck.trailer.gameObject, 0);
                SetTagRecursively(truck.trailer.gameObject, "Decor");
                StartCoroutine(WaitAndSetTag(1.0f, truck.trailer.gameObject, "Car"));
                truck.trailer.BroadcastMessage("OnCrashed", this.mCar, SendMessageOptions.DontRequireReceiver);
                truck.trailer = null;
                truck.trailerColliders = null;
                truck.trailerMesh = null;
                truck.trailerWheels = null;
            }

            // The hanger is detached the same way at 70% of the player's velocity, but it is not
            // sent OnCrashed.
            if (truck.hanger != null)
            {
    
                truck.hangerMesh.transform.parent = truck.hanger.transform;
                truck.hanger.transform.parent = null;
                truck.hanger.GetComponent<CarBodyDelegate>().enabled = false;
                truck.hanger.isKinematic = false;
                truck.hanger.velocity = this.mCar.Velocity * 0.7f;

                SetLayerRecursively(truck.hanger.gameObject, 0);
                SetTagRecursively(truck.hanger.gameObject, "Decor");
                StartCoroutine(WaitAndSetTag(1.0f, truck.hanger.gameObject, "Car"));

                truck.hanger = null;
                truck.hangerColliders = null;
                truck.hangerConnector = null;
                truck.hangerMesh = null;
                truck.hangerShadow = null;
                truck.hangerWheels = null;
            }

            DestroyImmediate(tmpCar.gameObject);
            mCarToHack.RemoveLaneEntry();
            mCarToHack.DespawnCar();
        }

        // Camera distance becomes the negative distance from the camera point, with its height set
        // to 0, to the car's new position.
        var campoint = Autobahn.Instance.cameraObj.transform.position;
        campoint.y = 0;
        float distanceToCam = (mCar.transform.position - campoint).magnitude;
        mPlayerCar.cameraDistance = -distanceToCam;
    
        // Final state: the takeover is ended, progress is zeroed and hasAction is cleared.
        // HasHacked blocks any further use.
        HasHacked = true;
        mHackingInProgress = false;
        progressEffect.Stop();
        mCooldown.Value = 0;
        mPlayerCar.hasAction.Value = false;
     
       
    }

    /// <summary>
    /// Runs one frame after a truck takeover. It zeroes the local position of the Tractor child,
    /// removes a named effect clone from the new mesh, and destroys the mesh copy passed in.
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
    /// Waits timeToWait seconds, then retags the whole hierarchy. DoHack uses it to give detached
    /// trailers and hangers the Car tag back.
    /// </summary>
    public static IEnumerator WaitAndSetTag(float timeToWait, GameObject setTagTo, string tag)
    {
        yield return new WaitForSeconds(timeToWait);
        SetTagRecursively(setTagTo, tag);
    }
    /// <summary>
    /// Sets the layer on the object and on every descendant, inactive ones included.
    /// SetTagRecursively works the same way for tags.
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
    
    /// <summary>
    /// Like HandleDoubleTap, this only forwards to DoAction, so every start goes through the same
    /// checks.
    /// </summary>
    private void OnSwipeUp()
    {
        Debug.Log("Hacking started");
        DoAction();
    }



    /// <summary>
    /// Starts a takeover of the car ahead if it is within maxHackingDist. It is refused after a
    /// takeover, during one and before mNextHckPoss. successfulHack is fixed here: the gap must
    /// exceed minHackingDist and the lane must be above 0. Otherwise progress runs to its end without
    /// completing or slowing the car.
    /// </summary>
    private void DoAction()
    {
        Debug.Log("Do Hacking Action");
        if (HasHacked || mHackingInProgress)
        {
            return;
        }

        if (mNextHckPoss > Time.time)
        {
            Debug.Log("Hacking on CD");
            return;
        }


        var lane = mCar.Autobahn.GetLane(mCar.Lane);

        Car nextCar = null;
        if (lane != null)
        {
            nextCar = lane.GetNextCar(mCar.BahnPosition);
        }


        if (nextCar != null && nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2 <= (maxHackingDist ))
        {
            // Speed is saved before any slowdown, so that a cancel and a completed hack can
            // restore it.
            SavedSpeed = mCar.speed;
            mCarToHack = nextCar;
            mHackingInProgress = true;
            progressEffect.Play();
            mNextHckPoss = Time.time + timeToHack;
            spawnedParticles = Instantiate(ParticleSys);
			// Particles go on the target's mesh, or on a truck's tractor mesh with an extra
			// forward offset. The same test sets mTruckHack for DoHack.
			if (nextCar.GetComponent<Truck> () == null) {
                spawnedParticles.transform.SetParent(nextCar.meshTransform);
                spawnedParticles.transform.localPosition = new Vector3 (0.0f, 1.5f, 0.0f);
				mTruckHack = false;
			} else {
                spawnedParticles.transform.SetParent(nextCar.GetComponent<Truck>().tractorMesh.transform);	
                spawnedParticles.transform.localPosition = new Vector3 (0.0f, 1.5f, 1.3f);
				mTruckHack = true;
			}

            spawnedParticles.transform.localScale = Vector3.one;
            spawnedParticles.transform.localRotation = Quaternion.Euler(new Vector3(270.0f, 0.0f, 0.0f));
            spawnedParticles.SetActive(true);
			// A gap of 18 with minHackingDist 10 in lane 1 can succeed; a gap of 8, or lane 0 or
			// below, cannot.
			successfulHack = nextCar.BahnPosition - mCar.BahnPosition - mCar.length / 2 > minHackingDist && mCar.Lane > 0;
            // Replaces any warmup fill with one that lasts the whole takeover.
            ResetCooldown();
            powerUpAnim = LoadHacking(timeToHack);
            Debug.Log("Option2");
            StartCoroutine(powerUpAnim);
         
            
        }
        else
        {
            // Nothing ahead, or too far away: the attempt is only logged.
            if (nextCar != null)
            {
                Debug.Log("Abstand: " + (nextCar.BahnPosition - mCar.BahnPosition));
            }
            else
            {
                Debug.Log("Kein Auto vor dir");
            }
        }
    }

    private void HandleDoubleTap()
    {
        Debug.Log("Hacking started");
        DoAction();
    }


    /// <summary>
    /// Adds deltaTime / timeTillFinished each frame until the value reaches 1, so the fill lasts
    /// about timeTillFinished seconds. At 60 frames per second and 0.5 seconds, each step adds
    /// about 0.033; the last step can leave the value slightly above 1.
    /// </summary>
    IEnumerator LoadHacking(float timeTillFinished = 0.5f)
    {
        mCooldown.Value = 0;

        while (mCooldown.Value < 1.0f)
        {
            mCooldown.Value += Time.deltaTime / timeTillFinished;
            yield return null;
        }
    }

    public ReactiveProperty<float> GetCooldown()
    {
        return mCooldown;
    }

    public string GetName() {
        return "hijack";
    }
}
