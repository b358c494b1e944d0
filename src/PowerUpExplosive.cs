/*
 * Turns the car's action into self-destruction. The M key, TV controller inputs, a double tap, a
 * swipe up, or a DoAction message crash the car at once and clear its action flag. OnCrashed
 * spawns the configured explosion parented to the car. The cooldown is created at 1 and nothing
 * here changes it.
 */
using UniRx;
using UnityEngine;

public class PowerUpExplosive : MonoBehaviour, IPowerUp {

	private Car mCar;
	private PlayerCar mPlayerCar;
	private Rigidbody mRigidBody;
	
	public Explosion crashExplosion;
	private ReactiveProperty<float> mCooldown = new ReactiveProperty<float>(1);
	
	public void AddToCar(Car car, PlayerCar playerCar, Rigidbody rigidBody)
	{
		mCar = car;
		mPlayerCar = playerCar;
		mRigidBody = rigidBody;
		
		// Setting the flag makes the HUD offer the action button for this power-up.
		mPlayerCar.hasAction.Value = true;
	}
	
	void Update()
	{
		if((Input.GetKeyDown(KeyCode.M) || (GamePlatform.IsTV && (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed || InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed || Input.GetKeyDown(KeyCode.UpArrow) || InControl.InputManager.ActiveControllerDevice.RightTrigger.WasPressed))) && !GameSceneManager.Paused)
		{
			DoAction();
		}
	}
	
	private void DoAction()
	{
		// Crash runs on every trigger, with no game-state or crashed check. Clearing hasAction
		// then hides the HUD's action button.
		mCar.Crash(0f);
		mPlayerCar.hasAction.Value = false;
	}
	private void HandleDoubleTap() 
	{
		DoAction();
	}
	
	private void OnSwipeUp()
	{
		DoAction();
	}
	
	void OnCrashed()
	{
		if(crashExplosion == null)
			return;
		
		Explosion newExplosion = Instantiate(crashExplosion, transform.position, Quaternion.identity);
		// Parenting keeps the explosion moving with the car.
		newExplosion.transform.parent = transform;
	}
	
	public ReactiveProperty<float> GetCooldown()
	{
		return mCooldown;
	}
	
	public string GetName()
	{
		return "explosive";
	}
}
