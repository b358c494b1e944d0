using UnityEngine;

/// <summary>
/// Resets the player data and restarts the game.
/// </summary>
public class GameResetScene : MonoBehaviour {

    public static readonly string kSceneName = "GameReset";

	// Use this for initialization
	void Start () 
    {
        // Player data is reloaded only after the reset so the session sees the cleared values
        // before the menu launches; the reset is saved before it, so a new start keeps it.
        PlayerData.Instance.ResetAllValues();
        GameSession.ReloadPlayerData();
        PlayerData.Instance.Synchronize();
        SingletonDataObject<GameDataManager>.Active.LaunchMenu();
	}
}
