using UnityEngine;

/// <summary>
/// Picks what the camera shows once the player has crashed: each frame the crashed cars report how
/// much is going on with them (their kinetic energy), and the most interesting one near the player's
/// crash becomes the target. Car.UpdateCamera follows the target; other code may set it directly (the
/// nitro boost points it at the player). The value of the current pick is kept in
/// mostInterstingVal, and the round only ends once it has dropped.
/// </summary>
public class CrashCamController : MonoBehaviour
{
	private static CrashCamController msInstance;
	public static CrashCamController Instance { get { return msInstance; } }

	/// <summary>
	/// Crashes farther than this from where the player crashed are not followed (wrecks slide up to
	/// about 150 m).
	/// </summary>
	public float maxDistanceToPlayer = 250.0f;

	[HideInInspector] public Transform target;
	[HideInInspector] public float mostInterstingVal = 0.0f;
	[HideInInspector] public bool crashStarted = false;
	[HideInInspector] public Vector3 playerPosition;

	private Transform mCandidate;
	private float mCandidateVal;

	void Awake()
	{
		msInstance = this;
	}

	void OnDestroy()
	{
		if (msInstance == this) {
			msInstance = null;
		}
	}

	/// <summary>
	/// Called by a crashed car every frame it moves; only counts after the player's crash.
	/// </summary>
	public void ReportCrash(Transform crashed, float value)
	{
		if (!crashStarted || crashed == null || value <= mCandidateVal) {
			return;
		}
		if ((crashed.position - playerPosition).sqrMagnitude > maxDistanceToPlayer * maxDistanceToPlayer) {
			return;
		}
		mCandidate = crashed;
		mCandidateVal = value;
	}

	/// <summary>
	/// Takes the best report of the frame. With no report the value drops to 0 and the camera stays
	/// on its last target.
	/// </summary>
	void LateUpdate()
	{
		if (!crashStarted) {
			return;
		}
		mostInterstingVal = mCandidateVal;
		if (mCandidate != null) {
			target = mCandidate;
		}
		mCandidate = null;
		mCandidateVal = 0.0f;
	}
}
