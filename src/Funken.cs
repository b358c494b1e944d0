/*
 * Toggles a RawImage on and off every interval seconds of Time.time. The next toggle falls
 * interval seconds after the public startTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class Funken : MonoBehaviour
{
    public RawImage rawImage;

    public float startTime;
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


	        startTime = Time.time;
	    }
	}
}
