using UnityEngine;

//-----------------------------------------------------------------------------
// SingletonObject
//-----------------------------------------------------------------------------
/// <summary>
/// One persistent instance per MonoBehaviour type. Instance creates its host object on first use
/// (assets such as TitleData reach it while loading, before any scene object exists); a copy
/// placed in a scene becomes the instance if it wakes first. Outside play mode nothing is created
/// and Instance stays null.
/// </summary>
public class SingletonObject<T> : MonoBehaviour where T : SingletonObject<T>
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	private static T msInstance;

	public static T Instance
	{
		get
		{
			if (msInstance == null && Application.isPlaying)
			{
				// Adding the component runs Awake at once, which sets msInstance.
				GameObject go = new GameObject(typeof(T).Name);
				go.AddComponent<T>();
			}
			return msInstance;
		}
	}

	//---------------------------------------------------------------------
	// MonoBehaviour Interface
	//---------------------------------------------------------------------
	private void Awake()
	{
		// A second copy destroys itself, so the first instance keeps its state.
		if (msInstance != null && msInstance != this)
		{
			Destroy(gameObject);
			return;
		}

		msInstance = (T)this;
		DontDestroyOnLoad(gameObject);

		OnAwake();
	}

	private void OnDestroy()
	{
		if (msInstance == this)
		{
			msInstance = null;
		}
	}

	//---------------------------------------------------------------------
	// Overrides
	//---------------------------------------------------------------------
	/// <summary>
	/// Runs once, in the Awake of the instance that is kept.
	/// </summary>
	protected virtual void OnAwake()
	{
	}
}
