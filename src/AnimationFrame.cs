/*
 * Poses the object at a fraction of its animation clip's length on start.
 */
using UnityEngine;

[RequireComponent( typeof(Animation) )]
public class AnimationFrame : MonoBehaviour
{
	public float relPosition = 1f;

	void Start ()
	{
		GetComponent<Animation>().clip.SampleAnimation( gameObject, GetComponent<Animation>().clip.length * relPosition );
	}
}
