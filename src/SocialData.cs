/*
 * An asset that maps internal achievement and leaderboard ids to two platform-specific ids per
 * entry. The lookups lowercase the requested id and return the first entry whose stored id matches
 * exactly, skipping null entries. Stored ids are not lowercased, so only lowercase ones can match.
 * A null or empty id, or an unset array, returns null.
 */
using UnityEngine;

[CreateAssetMenu]
public class SocialData : ScriptableObject {

	#region Inner Classes

    [System.Serializable]
    public class SocialId {
        public string id;

        public string gpgId;
        public string gcId;
    }

	#endregion

	#region Fields

	[SerializeField]
	private SocialId[] m_Achievements;
	[SerializeField]
	private SocialId[] m_Leaderboards;

	#endregion

	#region Interface

	public SocialId GetAchievement (string id) {
		if (m_Achievements == null || string.IsNullOrEmpty(id)) return null;

		id = id.ToLower();

		for (int i = 0; i < m_Achievements.Length; ++i) {
			if (m_Achievements[i] == null) continue;
			if (m_Achievements[i].id == id) return m_Achievements[i];
		}

		return null;
	}

	public SocialId GetLeaderboard (string id) {
		if (m_Leaderboards == null || string.IsNullOrEmpty(id)) return null;

		id = id.ToLower();

		for (int i = 0; i < m_Leaderboards.Length; ++i) {
			if (m_Leaderboards[i] == null) continue;
			if (m_Leaderboards[i].id == id) return m_Leaderboards[i];
		}

		return null;
	}

	#endregion
}
