using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The host's part of the start: after EngineHost.Reset, Register builds the project's assets
	/// and registers the build's scenes; EngineHost.LoadFirstScene(0) then starts the game as the
	/// player does.
	/// </summary>
	public static class ExampleGame
	{
		public static GameAssets Assets { get; private set; }

		public static GameDataManager GameData { get { return Assets.gameData; } }

		public static Prefabs Prefabs { get { return Assets.prefabs; } }

		/// <summary>
		/// Once per EngineHost.Reset (which empties the build's scene list); later calls keep what
		/// was built.
		/// </summary>
		public static void Register()
		{
			if (Assets != null && SceneManager.sceneCountInBuildSettings > 0)
			{
				return;
			}
			Assets = GameAssets.Build();
			Scenes.Register(Assets);
		}
	}
}
