using UnityEngine;

public class CloneLocalRotation : MonoBehaviour
{
	// Update is called once per frame
	void LateUpdate () {
        // Runs in LateUpdate so the copy picks up source's rotation after this frame's Update
        // changes.
        transform.localRotation = source.localRotation;
    }

    public Transform source;
}
