/*
 * Keeps settings in PlayerPrefs, loaded once as a resource asset and shared through Instance. When
 * the asset is enabled, the base class builds Muted, its one ReactiveProperty field, through
 * CreateBoolProperty, which reads the stored value and writes every later change back.
 */
using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// PlayerPrefsManager
//-----------------------------------------------------------------------------
[CreateAssetMenu]
public class PlayerPrefsManager : ReactivePropertyContainer<PlayerPrefsManager>
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	public static readonly string kResourcePath = "PlayerPrefs";

	public static PlayerPrefsManager msInstance;
	public static PlayerPrefsManager Instance
	{
		get
		{
			// Loads the PlayerPrefs resource on first use; if it is missing, an error is logged
			// and an empty instance is created so callers still get an object.
			if (msInstance != null) return msInstance;
			
			var newInst = Resources.Load<PlayerPrefsManager>(kResourcePath);
			if (newInst == null)
			{
				Debug.LogError("[PlayerPrefsManager] Could not load PlayerPrefs default resource");
				newInst = ScriptableObject.CreateInstance<PlayerPrefsManager>();
			}
			
			msInstance = newInst;

			return newInst;
		}
	}

	public ReactiveProperty<bool> Muted;
	
	//---------------------------------------------------------------------
	// PropertyFactory Interface
	//---------------------------------------------------------------------
	public override ReactiveProperty<int> CreateIntProperty(string key, int defaultValue)
	{
		// Only int, bool and string factories are given; long or string array properties on this
		// container throw NotSupportedException from the base.
		int value = PlayerPrefs.GetInt(key, defaultValue);
		var prop = new ReactiveProperty<int>(value);
		
		// SkipLatestValueOnSubscribe keeps the starting value from being written straight back,
		// and DistinctUntilChanged skips writes when the same value is assigned again.
		prop.SkipLatestValueOnSubscribe().DistinctUntilChanged().Subscribe(newValue =>
		{
			PlayerPrefs.SetInt(key, newValue);
		});
		
		return prop;
	}

	public override ReactiveProperty<bool> CreateBoolProperty(string key, bool defaultValue)
	{
		// Bools are stored as ints, 1 for true and 0 for false; any nonzero stored int reads as
		// true.
		bool value = PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		var prop = new ReactiveProperty<bool>(value);
		
		prop.SkipLatestValueOnSubscribe().DistinctUntilChanged().Subscribe(newValue =>
		{
			PlayerPrefs.SetInt(key, newValue ? 1 : 0);
		});
		
		return prop;
	}
	
	public override ReactiveProperty<string> CreateStringProperty(string key, string defaultValue)
	{
		string value = PlayerPrefs.GetString(key, defaultValue);
		// A null or empty result is normalized to string.Empty, so the property never starts as
		// null.
		if (string.IsNullOrEmpty(value))
		{
			value = string.Empty;
		}
		var prop = new ReactiveProperty<string>(value);
		
		prop.SkipLatestValueOnSubscribe().DistinctUntilChanged().Subscribe(newValue =>
		{
			PlayerPrefs.SetString(key, newValue);
		});
		
		return prop;
	}
}
