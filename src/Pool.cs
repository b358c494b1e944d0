/*
 * Recycles objects on a stack: Spawn reuses the most recently despawned one or creates a new T,
 * and Despawn resets before storing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pool<T> where T : IReusable, new()
{
  Stack<T> mPool = new Stack<T>();

  public Pool()
  {
  }

  public T Spawn()
  {
    if (mPool.Count == 0)
    {
      return new T();
    }

    return mPool.Pop();
  }

  public void Despawn(T obj)
  {
    if (obj == null) return;

    obj.Reset();
    mPool.Push(obj);
  }
}
