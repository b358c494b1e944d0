/*
 * Destroys its game object despawnTime seconds after starting, using a coroutine Start.
 */
using System;
using UnityEngine;
using System.Collections;

public class AutoDestruct : MonoBehaviour {
	public float despawnTime = 5;
	
	IEnumerator Start ()
	{
		yield return new WaitForSeconds( despawnTime );
		UnityEngine.Object.Destroy( gameObject );
	}
}
