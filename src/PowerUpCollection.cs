/*
 * Stores the power-up assets and finds one by key with a linear search.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenu]
public class PowerUpCollection : ScriptableObject
{
	[SerializeField]
	private PowerUpInfo[] m_PowerUps;

	private void OnEnable()
	{
		if (m_PowerUps == null)
		{
			m_PowerUps = new PowerUpInfo[0];
		}
		// Null entries are stripped on enable, so lookups and GetObjects see only real assets.
		m_PowerUps = m_PowerUps.Where(p => p != null).ToArray();
	}

	public PowerUpInfo GetObject(string name)
	{
		return FindObject(name);
	}
	
	public PowerUpInfo FindObject(string name)
	{
		for (int i = 0; i < m_PowerUps.Length; ++i)
		{
			if (m_PowerUps[i] != null && m_PowerUps[i].key == name)
			{
				return m_PowerUps[i];
			}
		}
		
		// Returns null when no key matches; with duplicate keys the first one wins.
		return null;
	}

	public PowerUpInfo[] GetObjects()
	{
		return m_PowerUps;
	}

}
