using UnityEngine;
using System.Linq;

[CreateAssetMenu]
public class WheelsPrefabCollection : ScriptableObject
{
	[SerializeField]
	private WheelMesh[] m_Prefabs;

	private void OnEnable()
	{
		if (m_Prefabs == null)
		{
			m_Prefabs = new WheelMesh[0];
		}
		// Null entries in the serialized array are dropped once on enable.
		m_Prefabs = m_Prefabs.Where(p => p != null).ToArray();
	}

	/// <summary>
	/// Linear scan by the key of the wheel's WheelInfo (its model name, as stored in a car
	/// configuration); returns the first match, or null when none matches.
	/// </summary>
	public WheelMesh FindObject(string name)
	{
		for (int i = 0; i < m_Prefabs.Length; ++i)
		{
			if (m_Prefabs[i] != null && m_Prefabs[i].info != null && m_Prefabs[i].info.key == name)
			{
				return m_Prefabs[i];
			}
		}

		return null;
	}
}
