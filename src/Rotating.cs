/*
 * Spins the object on its local axes at speed degrees per second. moveTillVisible moves it to a
 * fixed local spot when its collider lies outside the main camera's view.
 */
using UnityEngine;

public class Rotating : MonoBehaviour {
	public Vector3 speed = Vector3.zero;

	public void moveTillVisible()
	{
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(GameCamera.mainCamera);  
		if (gameObject.GetComponent<Collider>() != null && !GeometryUtility.TestPlanesAABB(planes, gameObject.GetComponent<Collider>().bounds)) {
			transform.localPosition = new Vector3(0.4f,0f,-2.5f);
		}	
	}

	void Update () {
		transform.Rotate(speed * Time.deltaTime * 1, Space.Self);
	}
}
