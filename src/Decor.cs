using UnityEngine;
using PathologicalGames;

/// <summary>
/// Roadside decoration spawned by AutobahnPart.SpawnDecor from the "Decor" pool. The part only flags
/// it when its road is despawned; the decor then goes back to the pool it was spawned from.
/// </summary>
public class Decor : MonoBehaviour
{
    public bool CanDespawn
    {
        set
        {
            if (!value || !gameObject.activeSelf)
            {
                return;
            }
            // Spawned instances sit under their SpawnPool; one that was not spawned from a pool is
            // left alone.
            Transform parent = transform.parent;
            SpawnPool pool = parent != null ? parent.GetComponent<SpawnPool>() : null;
            if (pool != null)
            {
                pool.Despawn(transform);
            }
        }
    }
}
