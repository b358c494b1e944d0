using UnityEngine;

/// <summary>
/// Base of the components an ObjectPool hands out and takes back.
/// </summary>
public abstract class PoolableUnityObject : MonoBehaviour
{
}
