/*
 * Keeps a single SpawnPools object alive across scene loads and publishes it through a reactive
 * property. A second instance logs an error and destroys itself. Instance emits the first non-null
 * value, so subscribers wait until Awake has registered one.
 */
using PathologicalGames;
using UnityEngine;
using System.Linq;
using UniRx;

public class SpawnPools : MonoBehaviour {

	private static readonly ReactiveProperty<SpawnPools> msActive = new ReactiveProperty<SpawnPools>();
	public static SpawnPools Active {
		get {
			return msActive.Value;
		}
	}

	public static IObservable<SpawnPools> Instance {
		get {
			return msActive.Where (instance => instance != null).First ();
		}
	}

	void Awake () {
		if (msActive.Value != null) {
			Debug.LogError("Spawn pools created multiple times!");
			GameObject.Destroy (gameObject);
			return;
		}

		msActive.Value = this;
		DontDestroyOnLoad (gameObject);
	}

	// Use this for initialization
	void Start () {
		PoolManager.Pools ["Shuriken"].maxParticleDespawnTime = 10;
	}

	void OnDestroy() {
		// Only the registered instance clears the slot, so a destroyed duplicate leaves it
		// untouched.
		if (msActive.Value == this) {
			msActive.Value = null;
		}
	}
}
