using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one global engine: tests that drive it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game on a fresh engine with its own temporary data folder, built as the example builds it
/// (ExampleGame.Register). Dispose ends the engine and deletes the folder.
/// </summary>
public sealed class TestGame : IDisposable
{
  public readonly string Root = Path.Combine(Path.GetTempPath(), "autobahn-test-" + Guid.NewGuid().ToString("N"));
  public string DataFolder { get { return Path.Combine(Root, "data"); } }

  public TestGame() : this(null) { }

  /// <summary>dataFolder: a second device or a second start may reuse another game's folder.</summary>
  public TestGame(string dataFolder)
  {
    if (dataFolder != null) Root = Path.GetDirectoryName(dataFolder);
    EngineHost.Reset(dataFolder ?? DataFolder);
    UnityEngine.Random.InitState(1);
    ExampleGame.Register();
  }

  public GameDataManager GameData { get { return ExampleGame.GameData; } }

  /// <summary>Scene 0, as the player starts the game, until the menu is up.</summary>
  public void StartToMenu()
  {
    EngineHost.LoadFirstScene(0);
    Assert.True(EngineHost.RunUntil(() => MainMenu.Instance != null && ScreenManager.Active != null
      && ScreenManager.Active.transform.Find("MainMenu").gameObject.activeSelf, 300), "menu up");
  }

  /// <summary>From the menu, Return presses Play; runs until the run is Playing.</summary>
  public PlayerCar StartRun()
  {
    if (MainMenu.Instance == null) StartToMenu();
    Input.PressKey(KeyCode.Return);
    Assert.True(EngineHost.RunUntil(() => GameSceneManager.Active != null
      && GameSceneManager.Active.StateMachine.CurrentState == GameState.Playing, 600), "run started");
    return PlayerCar.active;
  }

  public void Dispose()
  {
    EngineHost.Reset();
    try { if (Directory.Exists(Root)) Directory.Delete(Root, true); } catch (IOException) { }
  }
}
