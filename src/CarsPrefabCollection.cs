using UnityEngine;
using System.Linq;

/// <summary>
/// The traffic car and truck prefabs the Autobahn spawns, weighted by their carSpawnFact.
/// </summary>
[CreateAssetMenu]
public class CarsPrefabCollection : ScriptableObject
{
	[SerializeField]
	private Car[] m_Prefabs;

	private void OnEnable()
	{
		if (m_Prefabs == null)
		{
			m_Prefabs = new Car[0];
		}
		// Null entries in the serialized array are dropped once on enable.
		m_Prefabs = m_Prefabs.Where(p => p != null).ToArray();
	}

	public Car[] GetPrefabs()
	{
		return m_Prefabs;
	}
}
