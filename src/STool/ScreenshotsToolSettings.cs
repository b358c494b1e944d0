/*
 * Asset holding the capture resolutions, key combination and output path that ScreenshotsTool
 * reads; empty entries make it use defaults.
 */
using UnityEngine;

namespace STool
{
	[CreateAssetMenu(menuName = "STools/ScreenshotsToolSettings", fileName = "ScreenshotsToolSettings", order = 1)]
	public class ScreenshotsToolSettings : ScriptableObject {
		public Resolution[] Resolutions;
		public KeyCode[] KeysCombination;
		public string Path;
	}
}
