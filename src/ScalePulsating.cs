/*
 * Pulses the object's uniform scale between minScale and maxScale in a loop driven by the phase
 * value mCur.
 */
using UnityEngine;

public class ScalePulsating : MonoBehaviour {
	public float minScale = 1.0f, maxScale = 1.5f;
	public float interval = 1.0f;

	private float mCur;
	
	// Use this for initialization
	void Start () {
		mCur = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		float scale = minScale;
		
		// With interval 1 the phase advances 2 units a second. Over 0 to 1 the scale grows, over 1
		// to 2 it shrinks, and over 2 to 3 it rests at minScale; each phase takes 0.5 s before
		// mCur wraps.
		mCur += Time.deltaTime / interval * 2.0f;
		
		if (mCur > 3.0f) mCur = 0.0f;
		else if (mCur < 1.0f) scale = Mathf.Lerp(minScale, maxScale, mCur);
		else if (mCur < 2.0f) scale = Mathf.Lerp(maxScale, minScale, mCur - 1.0f);

		transform.localScale = new Vector3(scale, scale, scale);
	}
}
