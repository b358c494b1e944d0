using UnityEngine;

public class SimpleAnimation : MonoBehaviour {

	public bool Active = true;
	public float Length = 1.0f;
	public Vector3 From;
	public Vector3 To;

	private float curTime = 0.0f;

	private void Start()
	{
		curTime = 0.0f;
	}
	
	private void Update()
	{
		if(!Active) {
			return;
		}
		curTime += Time.deltaTime;
		// Length maps to pi and is then multiplied by pi again inside Sin, so one pass takes
		// Length/pi seconds; the motion oscillates around From rather than stopping at To.
		float val = curTime / Length * Mathf.PI;
		
		val = Mathf.Sin(val * Mathf.PI);
		transform.localPosition = From * (1.0f - val) + To * val;
	}
}
