using UnityEngine;

/// <summary>
/// Start-up settings read from the Resources asset "RuntimeGlobals"; without the asset the
/// defaults apply.
/// </summary>
[CreateAssetMenu]
public class RuntimeGlobals : ScriptableObject
{
	public static readonly string kResourcePath = "RuntimeGlobals";

	static RuntimeGlobals msInstance;

	public static RuntimeGlobals Instance
	{
		get
		{
			if (msInstance != null) return msInstance;

			msInstance = Resources.Load<RuntimeGlobals>(kResourcePath);
			if (msInstance == null)
			{
				msInstance = ScriptableObject.CreateInstance<RuntimeGlobals>();
			}
			return msInstance;
		}
	}

	/// <summary>
	/// While set, Bootstrap holds back loading the first game scene.
	/// </summary>
	public bool delayLaunch = false;
}
