namespace STool
{
	/// <summary>
	/// Size of the game's view. In a player this is the window: sizes are set with
	/// Screen.SetResolution and captured at 1:1. (The editor's Game view is not reachable from the
	/// game's code; there, too, the window size is set.)
	/// </summary>
	public static class GameViewAccess
	{
		public static Resolution GetCurrentSize()
		{
			return new Resolution(UnityEngine.Screen.width, UnityEngine.Screen.height);
		}

		/// <summary>
		/// Sets the view to size and returns the factor the capture must be scaled by to reach it,
		/// always 1 here. screen is the display's own resolution.
		/// </summary>
		public static int SetSize(Resolution size, UnityEngine.Resolution screen, bool fullScreen, int refreshRate)
		{
			UnityEngine.Screen.SetResolution(size.Width, size.Height, fullScreen, refreshRate);
			return 1;
		}
	}
}
