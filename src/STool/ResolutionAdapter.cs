using System.Collections.Generic;
using UnityEngine;

namespace STool
{
	/// <summary>
	/// Put beside the ScreenshotsTool to tell the game when the tool changes the window size: every
	/// active object tree receives the message OnResolutionChanged(Resolution).
	/// </summary>
	public class ResolutionAdapter : MonoBehaviour
	{
		// The adapter receives its own message too; this stops it from passing it on again.
		private static bool msNotifying = false;

		public void OnResolutionChanged(Resolution resolution)
		{
			if (msNotifying)
			{
				return;
			}

			// One broadcast per root, so every object below it gets the message once.
			HashSet<Transform> roots = new HashSet<Transform>();
			foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
			{
				roots.Add(behaviour.transform.root);
			}

			msNotifying = true;
			try
			{
				foreach (Transform root in roots)
				{
					root.BroadcastMessage("OnResolutionChanged", resolution, SendMessageOptions.DontRequireReceiver);
				}
			}
			finally
			{
				msNotifying = false;
			}
		}
	}
}
