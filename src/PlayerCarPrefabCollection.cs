using UnityEngine;
using System.Linq;

[CreateAssetMenu]
public class PlayerCarPrefabCollection : ScriptableObject
{
	[SerializeField]
	private PlayerCar[] m_Prefabs;

	private void OnEnable()
	{
		if (m_Prefabs == null)
		{
			m_Prefabs = new PlayerCar[0];
		}
		// Null entries in the serialized array are dropped once on enable, so indices and lookups
		// see only real prefabs.
		m_Prefabs = m_Prefabs.Where(p => p != null).ToArray();
	}

	public int NumberOfPrefabs
	{
		get { return m_Prefabs.Length; }
	}

	public PlayerCar GetObject(int index)
	{
		return m_Prefabs[index];
	}

	/// <summary>
	/// Linear scan by model name; returns the first match, or null when none matches.
	/// </summary>
	public PlayerCar FindObject(string name)
	{
		for (int i = 0; i < m_Prefabs.Length; ++i)
		{
			if (m_Prefabs[i] != null && m_Prefabs[i].unlockable != null && m_Prefabs[i].modelName == name)
			{
				return m_Prefabs[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Falls back to the first prefab when no model has that name; null only when the collection
	/// is empty.
	/// </summary>
	public PlayerCar GetObjectOrDefault(string name)
	{
		PlayerCar prefab = FindObject(name);
		if (prefab == null && m_Prefabs.Length > 0)
		{
			prefab = m_Prefabs[0];
		}

		return prefab;
	}
}
