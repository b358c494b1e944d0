/*
 * Slows every child Animator from the configured speed down to a stop, easing off as scaled time
 * passes or as the preloader reports progress. Start caches the animators and divides the linked
 * CopLight interval by speed; Update then recomputes one shared speed each frame and pushes it to
 * all animators.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour {

    public float speed = 0.1f;
    public float animationDuration = 2f;
    private float mCurSpeed;
    public CopLight copLight;

    private Animator[] mAnimators;
    private float mCurTime;

	// Use this for initialization
	void Start () {
	    mAnimators = GetComponentsInChildren<Animator>();
        mCurTime = 0;
        mCurSpeed = speed;
        UpdateAnimators();
        copLight.interval /= speed;
	}
	
	// Update is called once per frame
	void Update () {
        mCurTime += Time.deltaTime * mCurSpeed;
        // Whichever measure is further along wins. With animationDuration 2 and 1 s of scaled
        // time, progress is 0.5, and LoadingProgress 0.8 gives 0.3, so 0.5 is used and the speed
        // halves.
        var lMaxProgress = Mathf.Max(mCurTime / animationDuration, Preloader.LoadingProgress - 0.5f);
        var lFactor = 1f - lMaxProgress;
        if (lFactor > 0)
            mCurSpeed = lFactor * speed;
        else
            mCurSpeed = 0;

        UpdateAnimators();
	}

    private void UpdateAnimators()
    {
        for (int i = 0; i < mAnimators.Length; ++i)
        {
            mAnimators[i].speed = mCurSpeed;
        }
    }


}
