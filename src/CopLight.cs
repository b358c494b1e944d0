/*
 * Blinks a RawImage by flipping its enabled flag each time at least interval seconds of Time.time
 * have passed since the last flip.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopLight : MonoBehaviour
{
    public RawImage rawImage;

    private float startTime;
    public float interval = 1.0f;

	void Start ()
	{
	    startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
	    if (startTime + interval <= Time.time)
	    {
	        if (rawImage.enabled)
	            rawImage.enabled = false;
	        else
	            rawImage.enabled = true;

	        // Restarting from the current time rather than adding interval means any frame
	        // overshoot is dropped, not made up.
	        startTime = Time.time;
	    }
	}
}
