using UnityEngine;
using System.Collections;
using PathologicalGames;

public class AutoDespawn : MonoBehaviour {
	public float despawnTime = 5;
	
	int					mSpawnCounter;

	void OnSpawned()
	{
		StartCoroutine ( CheckDespawn() );
	}
		
	void OnDespawned()
	{
	  mSpawnCounter++;
	}
	
	IEnumerator CheckDespawn ()
	{
		// The counter rises on every despawn, so a stale coroutine from an earlier spawn sees a
		// different value and does nothing.
		int id = mSpawnCounter;
		yield return new WaitForSeconds( despawnTime );

		// Just in case item was respawned, we want to make sure we're despawning the right instance
		if ( id == mSpawnCounter )
		{
			// Despawns only when parented under a SpawnPool; otherwise the object is left alone.
			if ( transform.parent != null )
			{
				SpawnPool pool = transform.parent.GetComponent<SpawnPool>();
				if ( pool != null )
				{
				  pool.Despawn( transform );
				}
			}
		}
	}
}
