using UnityEngine;

/// <summary>
/// Marks the test-drive delivery crate; explosions leave its colliders alone.
/// </summary>
public class Crate : MonoBehaviour
{
}
