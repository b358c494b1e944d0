using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loading screen: loads the named scene in the background and publishes how far the load has got.
/// </summary>
public class Preloader : MonoBehaviour
{
	static float msLoadingProgress = 0f;

	/// <summary>
	/// Progress of the current load, 0 to 1.
	/// </summary>
	public static float LoadingProgress
	{
		get { return msLoadingProgress; }
	}

	[SerializeField]
	private string m_SceneName;

	private IEnumerator Start()
	{
		msLoadingProgress = 0f;

		AsyncOperation load = SceneManager.LoadSceneAsync(m_SceneName);
		while (!load.isDone)
		{
			msLoadingProgress = load.progress;
			yield return null;
		}

		msLoadingProgress = 1f;
	}
}
