using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one global engine: tests that drive it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the app, as a new process: a fresh engine with its own temporary data folder (or a
/// given one), the game's static state as at a process start, built as the example builds it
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
    NewProcess();
    UnityEngine.Random.InitState(1);
    ExampleGame.Register();
  }

  static readonly FieldInfo[] sRewardFields = typeof(RewardConstants).GetFields(BindingFlags.Public | BindingFlags.Static);
  static readonly object[] sRewardDefaults = sRewardFields.Select(f => f.GetValue(null)).ToArray();

  /// <summary>
  /// The engine's reset does not reach the game's own statics: what the jobs' classes keep for the
  /// life of a process starts anew here (the vault is read from the data folder again).
  /// </summary>
  static void NewProcess()
  {
    Reset(typeof(GameSession), "msFirstLaunch", -1, "msDidVersionChange", -1, "msInstallId", null, "msInitializationCompleted", false);
    Reset(typeof(GameVars), "msUserId", null);
    Reset(typeof(AdsManager), "msActiveNetworks", null, "msForceInMobi", false, "msMayShowInterstital", false, "msNextAdDenied", false, "mShowNextAdAfter", 0f);
    Reset(typeof(SocialManagerLegacy), "msLastSyncTime", 0f);
    Reset(typeof(Bootstrap), "msCreatedOnDemand", false);
    // null: the frame-rate meter's counters with nothing recorded
    Reset(typeof(FPS), "totalFrames", null, "totalMenuFrames", null, "totalGameFrames", null, "totalCrashFrames", null);
    for (int i = 0; i < sRewardFields.Length; ++i) sRewardFields[i].SetValue(null, sRewardDefaults[i]);
    Localize.setLanguageCode("none");
    PlayerVault.Load();
  }

  static void Reset(Type type, params object[] namesAndValues)
  {
    for (int i = 0; i < namesAndValues.Length; i += 2)
      type.GetField((string)namesAndValues[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, namesAndValues[i + 1]);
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
