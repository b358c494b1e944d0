/*
 * Inspector data: start spline paths, one for crates, and a duration.
 */
using UnityEngine;

public class SpawnPos : MonoBehaviour {

	public SplinePath startPath;
    public float startPathDuration;
    public SplinePath startPathCrate;
}
