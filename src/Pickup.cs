/*
 * Lets the player detonate their own car. Keyboard and controller input, a double tap and a swipe
 * up all lead to Explode, which crashes the car and then spawns one explosion. mHasExploded limits
 * this to one explosion per spawn, and OnSpawned clears it. A first-time tooltip chosen by
 * platform is recorded as learned only after a detonation; a crash hides it without recording.
 */
using UnityEngine;
using UniRx;
using InControl;

public class Pickup : MonoBehaviour {
	private static readonly string TooltipName = "DetonateTooltip";

	private PlayerCar mPlayerCar;
	public Explosion crashExplosion;

	bool mTooltipShown = false;
	private bool mFirstCrash = true;
	private bool mHasExploded = false;

	void Awake() {
		mPlayerCar = GetComponent<PlayerCar>();

		// A stored 0 means the player has not yet detonated with the tooltip showing.
		if (mPlayerCar != null && PlayerPrefs.GetInt(TooltipName, 0) == 0) {
			if (GamePlatform.IsButtonRemoteTV) {
				Tooltip.Instance.tooltip = (TooltipName + "_TV").l();
			} else if (GamePlatform.isAppleTV) {
				Tooltip.Instance.tooltip = (TooltipName + "_ATV").l();
			} else {
				Tooltip.Instance.tooltip = TooltipName.l();
			}


			mTooltipShown = true;
		}
	}

	void OnSpawned() {
		mHasExploded = false;
	}

	void HideTooltip(bool success = true)
	{
		if (mTooltipShown)
		{
			if (success)
			{
				PlayerPrefs.SetInt(TooltipName, 1);
			}
			Tooltip.DestroyTooltip();

			mTooltipShown = false;
		}
	}

	void Update()
	{
		// Space, or the controller's buttons, detonate only while the game is not paused.
		if((Input.GetKeyDown(KeyCode.Space) || (GamePlatform.IsTV && InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed
			|| InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed || InputManager.ActiveControllerDevice.RightTrigger.WasPressed)) && !GameSceneManager.Paused)
		{
			Explode();
		}
	}

	void OnCrashed(Car car) {
		HideTooltip (false);
	}

	void Explode()
	{
		if (mPlayerCar == null)
		{
			return;
		}
		// Detonation is ignored before the game starts, off the road, or after a crash; the crash
		// in the next step makes a second press return here.
		if (!GameSceneManager.GameStarted || mPlayerCar.car.Autobahn == null || mPlayerCar.car.HasCrashed)
		{
			return;
		}
		HideTooltip(true);
		mPlayerCar.car.Crash(0);
		ForceExplode();
	}

	void ForceExplode() {
		if (mHasExploded) {
			return;
		}
		Explosion newExplosion = Instantiate(crashExplosion, transform.position, Quaternion.identity);
		// The explosion is parented to the car so it moves with it.
		newExplosion.transform.parent = this.transform;
		mHasExploded = true;
	}

	 void HandleDoubleTap()
	{
		Explode();
	}

	void OnSwipeUp()
	{
		Explode();
	}

	void OnCarCrashedWithPlayer(Car otherCar) {
		// Only the first call acts; mFirstCrash is cleared whatever the other car's type is, and
		// OnSpawned does not reset it.
		if(!mFirstCrash) {
			return;
		}

		if (otherCar != null && mPlayerCar != null && otherCar.carType.CompareTo("Pickup") == 0) {
			ForceExplode ();
		}

		mFirstCrash = false;
	}

	void DoAction() {
		if(mPlayerCar == null) {
			return;
		}

		if (mPlayerCar.car.HasCrashed) {
			// SendMessage calls the named method on every component of this GameObject, so
			// "Explode" also reaches this class's private Explode.
			SendMessage ("ExplodeTNT", SendMessageOptions.DontRequireReceiver);
			return;
		} else {
			SendMessage ("Explode", SendMessageOptions.DontRequireReceiver);
		}
	}

}
