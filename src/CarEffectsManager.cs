using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Pools the skid marks and skid smoke that wheels start. Every frame it runs DoUpdate on each live
/// effect and takes back those that report they are done. Effects are children of this object, whose
/// origin should be the world origin, since they place themselves by local position.
/// </summary>
public class CarEffectsManager : MonoBehaviour
{
	private static CarEffectsManager msInstance;

	public SkidTrail skidTrailPrefab;
	public SkidParticles skidSmokePrefab;

	private List<IPoolable> mLive = new List<IPoolable>();
	private List<SkidTrail> mFreeTrails = new List<SkidTrail>();
	private List<SkidParticles> mFreeSmoke = new List<SkidParticles>();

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
	/// Null without a manager or prefab; the wheel then skids without marks.
	/// </summary>
	public static SkidTrail StartTrail(Vector3 pos)
	{
		if (msInstance == null || msInstance.skidTrailPrefab == null) {
			return null;
		}
		var trail = msInstance.Take(msInstance.mFreeTrails, msInstance.skidTrailPrefab);
		trail._StartTrail(pos);
		return trail;
	}

	public static SkidParticles StartSmoke(Vector3 pos, Quaternion rot)
	{
		if (msInstance == null || msInstance.skidSmokePrefab == null) {
			return null;
		}
		var smoke = msInstance.Take(msInstance.mFreeSmoke, msInstance.skidSmokePrefab);
		smoke._Start(pos, rot);
		return smoke;
	}

	/// <summary>
	/// New instances start inactive; the effects switch themselves on when they begin to show.
	/// </summary>
	private T Take<T>(List<T> free, T prefab) where T : IPoolable
	{
		T item;
		if (free.Count > 0) {
			item = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
		} else {
			item = (T)Instantiate(prefab, transform);
			item.gameObject.SetActive(false);
		}
		mLive.Add(item);
		return item;
	}

	void Update()
	{
		for (int i = mLive.Count - 1; i >= 0; --i) {
			var item = mLive[i];
			if (item == null) {
				mLive.RemoveAt(i);
				continue;
			}
			if (!item.DoUpdate()) {
				mLive.RemoveAt(i);
				if (item is SkidTrail) {
					mFreeTrails.Add((SkidTrail)item);
				} else {
					mFreeSmoke.Add((SkidParticles)item);
				}
			}
		}
	}
}
