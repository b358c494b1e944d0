using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
// ObjectPool
//-----------------------------------------------------------------------------
/// <summary>
/// Singleton pool of scene objects: despawned objects are deactivated and handed out again by
/// SpawnObject; new ones come from CreateObjectInstance.
/// </summary>
public abstract class ObjectPool<T> : SingletonObject<T> where T : ObjectPool<T>
{
	private Stack<PoolableUnityObject> mFreeObjects = new Stack<PoolableUnityObject>();

	/// <summary>
	/// Returns a pooled object, or a new one when none is free, active.
	/// </summary>
	public PoolableUnityObject SpawnObject()
	{
		PoolableUnityObject obj = null;
		// Pooled objects destroyed meanwhile (e.g. with a former parent) are skipped.
		while (obj == null && mFreeObjects.Count > 0)
		{
			obj = mFreeObjects.Pop();
		}

		if (obj == null)
		{
			obj = CreateObjectInstance();
		}

		obj.gameObject.SetActive(true);
		return obj;
	}

	/// <summary>
	/// Deactivates the object and keeps it for the next SpawnObject.
	/// </summary>
	public void DespawnObject(PoolableUnityObject obj)
	{
		if (obj == null)
		{
			return;
		}

		obj.gameObject.SetActive(false);
		if (!mFreeObjects.Contains(obj))
		{
			mFreeObjects.Push(obj);
		}
	}

	protected abstract PoolableUnityObject CreateObjectInstance();
}
