/*
 * Keeps the snow emitter at snowHeight over the camera's horizontal position. With damping, it
 * leads the emitter by the camera's horizontal velocity times extrapolationFact. It raises the
 * emitter by snowExtraHeight once the player's car has crashed.
 */
using UnityEngine;

public class SnowController : MonoBehaviour {
	
	public Transform snowMain;
	
	public float snowHeight = 20.0f;
	public float snowCamDist = 20.0f;
	public float snowExtraHeight = 10.0f;
	public float extrapolationFact = 1.0f;

	private Vector3 lastCamPos;

	// Use this for initialization
	void Start () {
		// Start skips extrapolation because lastCamPos has no previous frame yet.
		MoveSnow(false);
	}


	void MoveSnow(bool useDamping)
	{
		Transform camTransform = GameCamera.mainCamera.transform;
		Vector3 camPos = camTransform.position;

		Vector3 spawnSnowPos = camPos;
		spawnSnowPos.y = snowHeight;

		if (useDamping && Time.deltaTime > 0.0f)
		{
			// Velocity is distance over frame time: 0.5 units in 0.02 s gives 25 units/s, which
			// places the snow 25 units ahead with a factor of 1. The deltaTime check avoids
			// dividing by zero while paused.
			Vector3 camDelta = (camTransform.position - lastCamPos)/Time.deltaTime;
			camDelta.y = 0.0f;

			spawnSnowPos += camDelta * extrapolationFact;
		}
		
		if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
		{
			spawnSnowPos.y += snowExtraHeight;
		}
		
		lastCamPos = camTransform.position;
		


		snowMain.position = spawnSnowPos;
		
	}

	// Update is called once per frame
	void LateUpdate () {

		MoveSnow(true);

	}
}
