// Stand-in for PathologicalGames.PoolManager: the registry of SpawnPools by name (each pool adds itself in Awake).
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
  public static class PoolManager
  {
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
  }

  /// <summary>The pools by name; a missing name throws KeyNotFoundException, as a dictionary does.</summary>
  public sealed class SpawnPoolsDict
  {
    readonly Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

    internal SpawnPoolsDict() { }

    public SpawnPool this[string key]
    {
      get
      {
        if (!mPools.TryGetValue(key, out SpawnPool pool) || !IsLive(pool))
          throw new KeyNotFoundException("PoolManager: there is no SpawnPool named '" + key + "'.");
        return pool;
      }
    }

    internal void Add(SpawnPool pool)
    {
      if (mPools.TryGetValue(pool.poolName, out SpawnPool existing) && existing != pool && IsLive(existing))
      {
        Debug.LogError("PoolManager: a SpawnPool named '" + pool.poolName + "' already exists; the new one is not registered.");
        return;
      }
      mPools[pool.poolName] = pool;
    }

    internal void Remove(SpawnPool pool)
    {
      if (mPools.TryGetValue(pool.poolName, out SpawnPool existing) && ReferenceEquals(existing, pool)) mPools.Remove(pool.poolName);
    }

    // a pool left over from before an engine reset is not destroyed, but its scene is gone
    static bool IsLive(SpawnPool pool)
    {
      return pool != null && pool.gameObject.scene.IsValid();
    }
  }
}
