// Stand-in for PathologicalGames.SpawnPool: Spawn reuses a despawned instance of the prefab or
// instantiates one (under the pool unless a parent is given), activates it and broadcasts "OnSpawned";
// Despawn broadcasts "OnDespawned", deactivates the instance and keeps it under the pool for reuse.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
  /// <summary>
  /// This stub has no per-prefab settings: the real SpawnPool's prefab pools offer preloading,
  /// instance limits and culling of despawned instances, and none of these exist here.
  /// </summary>
  public class SpawnPool : MonoBehaviour
  {
    public string poolName = "";
    /// <summary>Longest time a spawned ParticleSystem stays out before it is despawned.</summary>
    public float maxParticleDespawnTime = 300f;

    [NonSerialized] Dictionary<Transform, List<Transform>> mDespawned;
    [NonSerialized] Dictionary<Transform, Transform> mPrefabOf;
    [NonSerialized] Dictionary<Transform, int> mSpawnCount;
    [NonSerialized] HashSet<Transform> mSpawned;

    void Awake()
    {
      // An empty name takes the GameObject's name unchanged in this stub; the real SpawnPool drops
      // "Pool" and "(Clone)" from it.
      if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name;
      PoolManager.Pools.Add(this);
    }

    // runtime state, made on first use (instances are compared by reference: a destroyed one equals null)
    void EnsureState()
    {
      if (mSpawned != null) return;
      mDespawned = new Dictionary<Transform, List<Transform>>(ReferenceEqualityComparer.Instance);
      mPrefabOf = new Dictionary<Transform, Transform>(ReferenceEqualityComparer.Instance);
      mSpawnCount = new Dictionary<Transform, int>(ReferenceEqualityComparer.Instance);
      mSpawned = new HashSet<Transform>(ReferenceEqualityComparer.Instance);
    }

    void OnDestroy()
    {
      PoolManager.Pools.Remove(this);
    }

    public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
    {
      return Spawn(prefab, pos, rot, null);
    }

    public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
    {
      if (prefab == null) throw new ArgumentException("SpawnPool " + poolName + ": the prefab to spawn is null.");
      EnsureState();
      Transform under = parent != null ? parent : transform;
      Transform inst = TakeDespawned(prefab);
      if (inst != null)
      {
        inst.SetParent(under, false);
        inst.position = pos;
        inst.rotation = rot;
      }
      else
      {
        // The clone keeps Unity's default name here; the real pool renames each new instance with
        // a three-digit count.
        inst = Instantiate(prefab, pos, rot, under);
        mPrefabOf[inst] = prefab;
      }
      mSpawned.Add(inst);
      mSpawnCount[inst] = mSpawnCount.TryGetValue(inst, out int n) ? n + 1 : 1;
      inst.gameObject.SetActive(true);
      inst.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
      return inst;
    }

    public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot)
    {
      if (prefab == null) throw new ArgumentException("SpawnPool " + poolName + ": the prefab to spawn is null.");
      Transform inst = Spawn(prefab.transform, pos, rot, null);
      var system = inst.GetComponent<ParticleSystem>();
      if (system != null)
      {
        system.Play();
        StartCoroutine(DespawnWhenDone(system, inst, mSpawnCount[inst]));
      }
      return system;
    }

    public void Despawn(Transform instance)
    {
      if (ReferenceEquals(instance, null)) return;
      EnsureState();
      if (!mSpawned.Contains(instance))
      {
        Debug.LogError("SpawnPool " + poolName + ": " + (instance == null ? "a destroyed object" : instance.name) + " was not spawned by this pool.");
        return;
      }
      mSpawned.Remove(instance);
      if (instance == null)
      {
        mPrefabOf.Remove(instance);
        mSpawnCount.Remove(instance);
        return;
      }
      instance.gameObject.BroadcastMessage("OnDespawned", this, SendMessageOptions.DontRequireReceiver);
      instance.gameObject.SetActive(false);
      if (instance.parent != transform) instance.SetParent(transform, false);
      Transform prefab = mPrefabOf[instance];
      if (!mDespawned.TryGetValue(prefab, out List<Transform> list))
      {
        list = new List<Transform>();
        mDespawned[prefab] = list;
      }
      list.Add(instance);
    }

    Transform TakeDespawned(Transform prefab)
    {
      if (!mDespawned.TryGetValue(prefab, out List<Transform> list)) return null;
      while (list.Count > 0)
      {
        Transform inst = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        if (inst != null) return inst;
        mPrefabOf.Remove(inst);
        mSpawnCount.Remove(inst);
      }
      return null;
    }

    IEnumerator DespawnWhenDone(ParticleSystem system, Transform inst, int spawn)
    {
      float start = Time.time;
      yield return null;
      while (system != null && system.IsAlive(true) && Time.time - start < maxParticleDespawnTime) yield return null;
      if (inst != null && mSpawned.Contains(inst) && mSpawnCount[inst] == spawn) Despawn(inst);
    }
  }
}
