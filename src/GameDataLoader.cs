/*
 * Activates the assigned game data, optionally creates its managers and spawn pools, then removes
 * itself outside the editor.
 */
using UnityEngine;

public class GameDataLoader : MonoBehaviour
{
		[SerializeField]
		private GameDataManager m_GameData;
		[SerializeField]
		private bool m_SpawnPools;
		
		
		private void Awake()
		{
				if(m_GameData != null)
				{
						m_GameData.MakeActive();
						
						if(m_SpawnPools)
						{
								m_GameData.CreateManagersAndSpawnPools();
						}
				}
				
				if(!Application.isEditor)
				{
						Destroy(gameObject);
				}
		}
}
