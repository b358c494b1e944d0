/// <summary>
/// The phases of one run; GameSceneManager allows only PreGame to Playing to GameOver.
/// </summary>
public enum GameState
{
	PreGame,
	Playing,
	GameOver
}
