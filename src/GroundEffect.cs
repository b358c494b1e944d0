/*
 * Follows a transform at a local offset. It destroys itself once a menu start is queued, the game
 * is not running, the hacker van has hacked or the player car has crashed.
 */
using UnityEngine;

public class GroundEffect : MonoBehaviour 
{
	public Transform toFollow;
	public Vector3 offset;
	private Hackervan mHVan;

	void Start () 
	{
		mHVan = PlayerCar.active.GetComponent<Hackervan>();
    }
	
	// Update is called once per frame
	void Update () 
	{
		if(MainMenu.StartQueued || !GameSceneManager.GameStarted || (mHVan != null && mHVan.HasHacked) || PlayerCar.active.car.HasCrashed)
		{
			Destroy(gameObject);
		}

		if(toFollow != null)
			transform.position = toFollow.TransformPoint(offset);        
	}
}
