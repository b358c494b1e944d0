using UnityEngine;
using InControl;

/// <summary>
/// Nitro of a sports car (Hackervan gains it by taking over a Cubara, Atilog or Liga). Fired like the
/// boost power-up, whose twin it is: the car speeds up to a capped speed, holds it briefly, then
/// slows back to its controlled speed. The trail is left behind at top speed, and a crash during
/// the boost sets off crashExplosion.
/// </summary>
public class CarBoost : MonoBehaviour
{
    public Explosion crashExplosion;
    public AudioSource nitroAudio;
    public ParticleSystem nitroSmoke;
    public GameObject nitroTrail;

    private Car mCar;
    private PlayerCar mPlayerCar;
    private Rigidbody mRigidBody;
    private Transform mTrailParent;

    private float mNitroEffectMinSpeed = 5;
    private float mNitroAcceleration = 200;
    private float mNitroDecceleration = 150;
    private float mNitroMaxSpeed = 180;
    private float mNitroMaxSpeedDuration = 0.1f;

    private bool mNitroEffectActive;
    private bool mNitroActive;
    private float mNitroMaxSpeedTime;

    /// <summary>
    /// Public because Hackervan adds this component and calls Awake again once it has filled in the
    /// fields. The trail comes back to the parent it has now each time the nitro fires.
    /// </summary>
    public void Awake()
    {
        mCar = GetComponent<Car>();
        mPlayerCar = GetComponent<PlayerCar>();
        mRigidBody = GetComponent<Rigidbody>();
        mNitroActive = false;
        mNitroEffectActive = false;

        if (nitroTrail != null)
        {
            mTrailParent = nitroTrail.transform.parent;
            nitroTrail.SetActive(false);
        }
        if (nitroSmoke != null)
        {
            nitroSmoke.Stop();
        }
    }

    void Update()
    {
        if (mCar == null)
        {
            return;
        }

        if (mNitroActive)
        {
            // Hold time only counts once the cap is reached.
            if (mNitroMaxSpeedTime < mNitroMaxSpeedDuration)
            {
                mCar.speed += mNitroAcceleration * TimeManager.smoothDeltaTime;
                if (mCar.speed > mNitroMaxSpeed)
                {
                    mNitroMaxSpeedTime += TimeManager.smoothDeltaTime;

                    mCar.speed = mNitroMaxSpeed;
                    DetachTrail();
                }
            }
            else
            {
                mCar.speed -= mNitroDecceleration * TimeManager.smoothDeltaTime;
                if (mCar.speed < mPlayerCar.ControlledSpeed)
                {
                    mPlayerCar.EnableSpeedControl();
                    CrashCamController.Instance.target = null;
                    mNitroActive = false;

                    if (!mCar.HasCrashed && nitroSmoke != null)
                    {
                        nitroSmoke.Stop();
                    }
                }
            }
        }

        if (mCar.HasCrashed)
        {
            DetachTrail();
        }

        if (mNitroEffectActive)
        {
            // Smoke keeps running until the body is below 5 m/s.
            if (mRigidBody.velocity.sqrMagnitude < mNitroEffectMinSpeed * mNitroEffectMinSpeed)
            {
                if (nitroSmoke != null)
                {
                    nitroSmoke.Stop();
                }
                mNitroEffectActive = false;
            }
        }

        if ((Input.GetKeyDown(KeyCode.M) || (GamePlatform.IsTV && (InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed || Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveControllerDevice.RightTrigger.WasPressed))) && !GameSceneManager.Paused)
        {
            FireNitro();
        }
    }

    private void DoAction()
    {
        FireNitro();
    }

    private void HandleDoubleTap()
    {
        FireNitro();
    }

    private void OnSwipeUp()
    {
        FireNitro();
    }

    private void FireNitro()
    {
        // Only the active player car, in a started game and on a road, may boost.
        if (mPlayerCar == null || mPlayerCar != PlayerCar.active || !GameSceneManager.GameStarted || mCar.Autobahn == null)
        {
            return;
        }

        if (mCar.HasCrashed || mCar.tankMode || mNitroActive)
        {
            return;
        }

        CrashCamController.Instance.target = mCar.meshTransform;
        mNitroActive = true;
        mNitroEffectActive = true;

        if (nitroTrail != null)
        {
            nitroTrail.transform.SetParent(mTrailParent);
            nitroTrail.transform.localPosition = Vector3.zero;
            nitroTrail.transform.localRotation = Quaternion.identity;
            nitroTrail.SetActive(true);
        }

        if (nitroSmoke != null)
        {
            nitroSmoke.Play();
        }

        if (nitroAudio != null)
        {
            nitroAudio.Play();
        }

        mNitroMaxSpeedTime = 0;

        mPlayerCar.DisableSpeedControl();
    }

    /// <summary>
    /// Leaves the trail where it is in the world, so the car drives away from it.
    /// </summary>
    private void DetachTrail()
    {
        if (nitroTrail != null)
        {
            nitroTrail.transform.SetParent(null, true);
        }
    }

    void OnCrashed()
    {
        // A crash explodes only while the boost is running.
        if (crashExplosion == null || !mNitroActive)
        {
            return;
        }

        Explosion newExplosion = Instantiate(crashExplosion, transform.position, Quaternion.identity);
        newExplosion.transform.parent = transform;
    }
}
