/*
 * Gives the player car a nitro boost. Several triggers lead to FireNitro, which disables speed
 * control and starts a two-phase state machine in Update. First the car accelerates to a speed cap
 * and holds it briefly, then it slows until it drops below the controlled speed, when control
 * returns. A cooldown property refills from 0 to 1 over about two seconds after each boost, and
 * new boosts are blocked until it is full. If both wheel objects are set, they ride on a trail
 * object that follows the car and is left behind in the world once the cap is reached or the car
 * crashes.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using InControl;

public class PowerUpBoost : MonoBehaviour , IPowerUp
{
	private Car mCar;
	private PlayerCar mPlayerCar;
	private Rigidbody mRigidBody;
	
	private float mNitroEffectMinSpeed = 5;
	private float mNitroAcceleration = 200;
	private float mNitroDecceleration = 150;
	private float mNitroMaxSpeed = 180;
	private float mNitroMaxSpeedDuration = 0.1f;

	private bool mNitroEffectActive;
	private bool mNitroActive;
	private float mNitroMaxSpeedTime;

	private Vector3 mNitroTrailLStartPos;
	private Vector3 mNitroTrailRStartPos;
	private Quaternion mNitroTrailLStartRot;
	private Quaternion mNitroTrailRStartRot;
	private GameObject mNitroTrail;

	/// <summary>
	/// Starting at 1 makes the first boost available immediately.
	/// </summary>
	private ReactiveProperty<float> mCooldown = new ReactiveProperty<float>(1);

	public GameObject leftWheel;
	public GameObject rightWheel;
	public ParticleSystem nitroSmoke;
	public Explosion crashExplosion;
	public AudioSource boostSound;

	public void AddToCar(Car car, PlayerCar playerCar, Rigidbody rigidBody)
	{
		mCar = car;
		mPlayerCar = playerCar;
		mRigidBody = rigidBody;

		if(leftWheel != null && rightWheel != null)
		{
			mNitroTrail = new GameObject("NitroTrail");
			mNitroTrail.transform.SetParent(transform);
			mNitroTrail.transform.localPosition = Vector3.zero;

			// Passing true keeps the wheels at their current world placement when they move under
			// the trail.
			leftWheel.transform.SetParent(mNitroTrail.transform, true);
			rightWheel.transform.SetParent(mNitroTrail.transform, true);

			mNitroTrail.SetActive(false);
		}
		//turn on boost button
		mPlayerCar.hasAction.Value = true;
	}

	void Update()
	{
		if(mNitroActive)
		{
			// Acceleration is 200 per smoothed second until speed exceeds 180. Only frames spent
			// at the cap count toward the 0.1 second hold.
			if(mNitroMaxSpeedTime < mNitroMaxSpeedDuration)
			{
				mCar.speed += mNitroAcceleration * TimeManager.smoothDeltaTime;
				if(mCar.speed > mNitroMaxSpeed)
				{
					mNitroMaxSpeedTime += TimeManager.smoothDeltaTime;

					mCar.speed = mNitroMaxSpeed;
					if(mNitroTrail != null)
						mNitroTrail.transform.SetParent(null,true);
				}
			}
			else
			{
				// The deceleration phase also restores the crash camera target. Smoke stops here
				// only when the car has not crashed.
				mCar.speed -= mNitroDecceleration * TimeManager.smoothDeltaTime;
				if(mCar.speed < mPlayerCar.ControlledSpeed)
				{
					mPlayerCar.EnableSpeedControl();
					CrashCamController.Instance.target = null;
					mNitroActive = false;

					if(!mCar.HasCrashed)
					{
						nitroSmoke.Stop();
					}
				}
			}
		}

		// Without wheels at setup there is no trail to leave behind.
		if(mCar.HasCrashed && mNitroTrail != null)
		{
			mNitroTrail.transform.SetParent(null,true);
		}

		if(mNitroEffectActive)
		{
			// Comparing squared speed with 25 avoids a square root.
			if(mRigidBody.velocity.sqrMagnitude < mNitroEffectMinSpeed*mNitroEffectMinSpeed)
			{
				nitroSmoke.Stop();
				mNitroEffectActive = false;
			}
		}

		// The M key works anywhere, and the controller inputs count only on TV platforms.
		// FireNitro performs the remaining checks.
		if((Input.GetKeyDown(KeyCode.M) || (GamePlatform.IsTV && (InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed || Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveControllerDevice.RightTrigger.WasPressed))) && !GameSceneManager.Paused) 
		{
			FireNitro();
		}
	}

	/// <summary>
	/// DoAction, HandleDoubleTap and OnSwipeUp are reached by name through messages, such as the
	/// HUD's DoAction broadcast.
	/// </summary>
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

	public void FireNitro()
	{
		// A boost is ignored unless this is the active player's car, the game has started, and the
		// car is on a road.
		if(mPlayerCar == null || mPlayerCar != PlayerCar.active || !GameSceneManager.GameStarted || mPlayerCar.car.Autobahn == null)
		{
			return;
		}

		// No new boost until the cooldown of the last one has refilled.
		if(mCar.HasCrashed || mCar.tankMode || mNitroActive || mCooldown.Value < 1.0f)
		{
			return;
		}

		CrashCamController.Instance.target = mCar.meshTransform;
		mNitroActive = true;
		mNitroEffectActive = true;

		if(mNitroTrail != null)
		{
			mNitroTrail.transform.SetParent(transform);
			mNitroTrail.transform.localPosition = Vector3.zero;
			mNitroTrail.transform.localRotation = Quaternion.identity;
			mNitroTrail.SetActive(true);
		}

		nitroSmoke.Play();

		if(boostSound != null)
		{
			boostSound.Play();
		}

		mNitroMaxSpeedTime = 0;
		mCooldown.Value = 0;

		mPlayerCar.DisableSpeedControl();
		// mNitroMaxSpeedTime is 0 here, so the refill lasts 2 seconds.
		IEnumerator coroutine = RefillCooldown(mNitroMaxSpeedTime + 2f);
		StartCoroutine(coroutine);
	}

	void OnCrashed()
	{
		// The explosion spawns only while a boost is running, and is parented so it moves with the
		// car.
		if(crashExplosion == null || !mNitroActive)
			return;

		Explosion newExplosion = Instantiate(crashExplosion, transform.position, Quaternion.identity);
		newExplosion.transform.parent = transform;
	}

	IEnumerator RefillCooldown(float timeTillFinished = 0.5f)
	{
		mCooldown.Value = 0f;
		while(mCooldown.Value < 1.0f)
		{
			// Each frame adds delta divided by the duration. Over 2 seconds at 60 fps that is
			// about 0.0083 per frame, and the loop ends once the value reaches 1, possibly
			// slightly above.
			mCooldown.Value += TimeManager.smoothDeltaTime * (1 / timeTillFinished);
			yield return null;
		}
	}

	public ReactiveProperty<float> GetCooldown()
	{
		return mCooldown;
	}

	public string GetName()
	{
		return "boost";
	}
}
