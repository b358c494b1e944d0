/*
 * Unity component base with a read-only active flag and abstract DoUpdate.
 */
using UnityEngine;

public abstract class IPoolable : MonoBehaviour
{
  protected bool mActive = false;
  public bool active { get { return mActive; } }

  public abstract bool DoUpdate();
}
