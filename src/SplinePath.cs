using UnityEngine;

/// <summary>
/// A path object referenced by SpawnPos (startPath, startPathCrate).
/// </summary>
public class SplinePath : MonoBehaviour
{
}
