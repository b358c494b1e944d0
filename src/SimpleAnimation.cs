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
		// Length maps to pi: in Length seconds the object goes from From to To and back, then the
		// sine carries it as far past From.
		float weight = curTime / Length * Mathf.PI;
		
		weight = Mathf.Sin(weight);
		transform.localPosition = From * (1.0f - weight) + To * weight;
	}
}
