/*
 * Adds shooting and engine damage to the player car on the same object. Awake spawns a muzzle
 * effect parented to the car mesh, gives the smoke renderers a private material copy and may show
 * a one-time shooting tooltip. DoAction, called by HandleTap, OnSwipeUp and the TV input check in
 * Update, fires a raycast shot if the car is active, the game has started and the reload has run
 * out. Collisions and explosions feed ApplyEngineDamage. It adds up clamped damage, ramps smoke
 * between half and full hitpoints and crashes the car once hitpoints are reached.
 */
using UnityEngine;


public class Tank : MonoBehaviour 
{
    PlayerCar mPlayerCar;
    float mEngineDamage = 0f;
    bool mDestroyed = false;
    /// <summary>
    /// Seconds left until the next shot. Fire sets it to reloadTime and Update counts it down every
    /// frame, also below zero.
    /// </summary>
    float mReloadStatus = 0f;

    public float engineHitpoints = 50000;
    public float maxDamagePerHit = 10000;
    public float minDamagePerHit = 300;
    /// <summary>
    /// Scales raw damage before clamping; a raw 500000 becomes 2000.
    /// </summary>
    private float mEngineDamageFact = 0.004f;

    public GameObject smallExplosionWithSmoke;
    public Transform fireOrigin;
    public Transform fireExitPoint;

    public float damageBlockTime = 0.5f;
    public float raycastHeight = 1;

    public Explosion tankHit;

    public AudioSource shotAudioSource;

	public GameObject engineSmoke;
	public Material engineSmokeMaterial;
	public float smokeIntensity = 0;
	public float postCrashDrag = 1f;
	public float postCrashAngularDrag = 0.05f;

	public Explosion crashExplosion;

    private GameObject mFireObject;
    private LightFlash mFireLight;
    private Material mSmokeMaterial;

    private static readonly string TooltipName = "ShootTooltip";
    private bool mTooltipShown;

    public float reloadTime = 2.5f;

    int mCarsDestroyed = 0;

	public AudioSource jumpSound;

    void Awake()
    {
		mPlayerCar = gameObject.GetComponent<PlayerCar>();

        mFireObject = Instantiate(smallExplosionWithSmoke, fireExitPoint.position, fireExitPoint.rotation);
        mFireObject.transform.parent = mPlayerCar.car.meshTransform;
        mFireLight = mFireObject.GetComponentInChildren<LightFlash>();

		engineSmoke.SetActive (false);

		// A copy, so changing the tint affects only this tank's smoke and not the shared asset.
		mSmokeMaterial = new Material (engineSmokeMaterial);
		mSmokeMaterial.SetColor ("_TintColor", new Color (0, 0, 0, 0));

		var smokeRenderers = engineSmoke.GetComponentsInChildren<Renderer> ();

		for (int i = 0; i < smokeRenderers.Length; ++i) {
			smokeRenderers[i].material = mSmokeMaterial;
		}

        // The key stays 0 until a shot is fired, so the tooltip appears on every spawn until the
        // player fires once.
        if (PlayerPrefs.GetInt(TooltipName, 0) == 0)
        {
            if(GamePlatform.IsButtonRemoteTV)
                Tooltip.Instance.tooltip = LocalizationExtension.l(TooltipName + "_TV");
            else if(GamePlatform.isAppleTV)
                Tooltip.Instance.tooltip = LocalizationExtension.l(TooltipName + "_ATV");
            else
                Tooltip.Instance.tooltip = LocalizationExtension.l(TooltipName);
            mTooltipShown = true;
        }
    }

    private void HideTooltip(bool success = true)
    {
        // Without success, as after a crash, the tooltip is removed but the key is not set, so it
        // shows again next time.
        if (!mTooltipShown) return;
        if (success)
        {
            PlayerPrefs.SetInt(TooltipName, 1);
        }
        Tooltip.DestroyTooltip();
        mTooltipShown = false;
    }

    private void HandleTap()
    {

        DoAction();
    }

    private void OnSwipeUp()
    {
        DoAction();
    }

    private void DoAction()
    {
        // Firing needs this tank to be the active player car, the game to be started and the car
        // to be on an Autobahn.
        if (!mPlayerCar || (mPlayerCar != PlayerCar.active) || !GameSceneManager.GameStarted ||
            (mPlayerCar.car.Autobahn == null))
        {
            return;
        }
        Fire();
    }

    private void Fire()
    {
        // A crashed or reloading car does nothing, including leaving the tooltip in place.
        if (mPlayerCar.car.HasCrashed || mReloadStatus > 0)
            return;
        
        mFireObject.GetComponent<ParticleSystem>().Play();
        mFireLight.DoFlash();
        shotAudioSource.Play();

        mReloadStatus = reloadTime;

        var rayOrigin = fireOrigin.position;
        // The ray starts at a fixed world height instead of the muzzle height, so its origin
        // doesn't depend on the car's pose.
        rayOrigin.y = raycastHeight;

		RaycastHit[] hits = Physics.RaycastAll(rayOrigin, fireExitPoint.TransformDirection(Vector3.forward));

        var hit = new RaycastHit();
        var hitSomething = false;
        var distance = Mathf.Infinity;

        // RaycastAll returns hits in no set order, so the loop keeps the nearest one, skipping
        // decor, collectables and this tank's own rigidbody.
        foreach (var h in hits)
        {
            if (h.distance < distance)
            {
                if (h.collider.CompareTag(Tags.Decor) || h.collider.CompareTag(Tags.Collectable) || h.rigidbody == GetComponent<Rigidbody>())
                {
                    continue;
                }
                hitSomething = true;
                hit = h;
                distance = h.distance;
            }
        }


        if (hitSomething)
        {
            // Only the nearest qualifying hit gets an explosion. A miss still uses the reload and
            // hides the tooltip.
            tankHit.ExplodeAt(hit.point, 1);
        }

        HideTooltip();
    }

    void Update()
    {
        mReloadStatus -= Time.deltaTime;
        if (mReloadStatus <= 0) {
            mPlayerCar.hasAction.Value = true;
        }
        if (mPlayerCar.car.HasCrashed)
        {
            // After a crash, smoke is forced to full on every frame.
            smokeIntensity = 1f;
        }
        if (smokeIntensity > Mathf.Epsilon)
        {
            engineSmoke.SetActive(true);
            // Smoke darkens as it thickens. Intensity 0.5 gives grey 0.25 at alpha 0.25, and
            // intensity 1 gives black at alpha 0.5.
            var grey = (1f - smokeIntensity) * 0.5f;
            mSmokeMaterial.SetColor("_TintColor", new Color(grey, grey, grey, smokeIntensity * 0.5f));
        }
        else
        {
            engineSmoke.SetActive(false);
        }

        if (GamePlatform.IsTV)
        {
            var device = InControl.InputManager.ActiveDevice;
            // RightTrigger is converted to a bool and is true while held, so holding it retries
            // every frame; the reload check in Fire sets the shot rate.
            if (device.GetControl(InControl.InputControlType.Action1).WasPressed || (device.Action3.WasPressed) ||
                InControl.InputManager.ActiveControllerDevice.RightTrigger || Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (!GameSceneManager.Paused)
                {
                    DoAction();
                }
            }
        }

		var car = this.GetComponent<Car>();

		// On lane 0 where the Autobahn part is not open, the car starts spinning. The jump sound
		// plays only on the frame spinning first turns on.
		if (car.Lane == 0 && !car.AutobahnPart.isOpen) {
            if (!car.spinning)
                this.jumpSound.Play();
			car.spinning = true;
		}
    }

    void OnGUI()
    {
        if (Application.isEditor)
        {
            // Editor-only readout of accumulated engine damage, truncated to a whole number.
            GUI.Label(new Rect(0, 0, 100, 30), ((long)mEngineDamage).ToString());
        }
    }

	public void OnCollisionEnter (Collision collision) 
    {
        var other = collision.gameObject;

        if (other.CompareTag(Tags.Decor) || other.CompareTag(Tags.Collectable))
            return;

        // For damageBlockTime seconds after a damaging hit, further collisions are ignored.
        if (mDamageBlockedUntil > Time.time)
            return;
        
        // Without an attached rigidbody the mass stays 0, so raw damage is 0 until the minimum
        // clamp raises it.
        float otherMass = 0;
        if (collision.collider.attachedRigidbody != null)
        {
            otherMass += collision.collider.attachedRigidbody.mass;
        }

        float damage = 0;

        foreach (var contact in collision.contacts)
        {
            // Relative velocity along the contact normal measures impact strength for each
            // contact.
            var curDmg = Vector3.Dot(contact.normal, collision.relativeVelocity);

            Vector3 hitDirection = contact.point - transform.position;
            hitDirection.y = 0;
            hitDirection.Normalize();
        
            var backDir = transform.TransformDirection(Vector3.back);
            backDir.y = 0;
            backDir.Normalize();

            var dot = Vector3.Dot(backDir, hitDirection);
            // Squaring the cosine weights hits by how directly they come from behind or ahead.
            // Straight on counts fully, and a hit from the side counts almost nothing.
            dot *= dot;
            damage += Mathf.Abs(curDmg * dot * otherMass);
        }

        ApplyEngineDamage(damage);
	}

    private void OnCarCrashedWithPlayer(Car car)
    {
        mCarsDestroyed++;
    }

    public bool Destroyed
    {
        get { return mDestroyed; }
    }

    private float mDamageBlockedUntil;

    private bool ApplyEngineDamage(float damage)
	{
        damage *= mEngineDamageFact;

        // Clamp damage.
        if (damage > maxDamagePerHit)
            damage = maxDamagePerHit;
        // Even zero damage becomes minDamagePerHit, so every counted collision costs at least 300
        // by default and opens the block window.
        if (damage < minDamagePerHit)
            damage = minDamagePerHit;

        mEngineDamage += damage;
        if (damage > 0f)
            mDamageBlockedUntil = Time.time + damageBlockTime;

		if (mEngineDamage > engineHitpoints * 0.5f)
	    {
			if(mEngineDamage < engineHitpoints)
			{
				// Smoke ramps linearly from 0 at half hitpoints to 1 at full; with 50000
				// hitpoints, 37500 damage gives 0.5.
				smokeIntensity = (mEngineDamage - (engineHitpoints * 0.5f)) / (engineHitpoints * 0.5f);
			}
			else
			{
				smokeIntensity = 1;
				mDestroyed = true;
				mPlayerCar.car.Crash(0f);
				return true;
			}
		}

        return false;
	}

    /// <summary>
    /// Explosion damage goes through the same scaling, clamp and block window as collisions. The
    /// result is true whenever accumulated damage has reached hitpoints.
    /// </summary>
    public bool CrashByExplosion(float expDamage)
    {
        return ApplyEngineDamage(expDamage);
    }

    private void OnCrashed()
    {
        HideTooltip(false);
        // Raises drag after the crash and attaches a crash explosion to the tank, if one is set.
        GetComponent<Rigidbody>().drag = postCrashDrag;
        GetComponent<Rigidbody>().angularDrag = postCrashAngularDrag;
        //If crashed fire explosion
        if (crashExplosion != null){
            var explosion = Instantiate(crashExplosion, transform.position, Quaternion.identity);
            explosion.transform.parent = transform;
        }
    }
}
