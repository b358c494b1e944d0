using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one global engine: tests that drive it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
  [Fact]
  public void SceneZeroOpensTheMenuAndPlayStartsARunThatDrives()
  {
    string root = Path.Combine(Path.GetTempPath(), "autobahn-start-" + Guid.NewGuid().ToString("N"));
    try
    {
      EngineHost.Reset(Path.Combine(root, "data"));
      ExampleGame.Register();
      EngineHost.LoadFirstScene(0);

      // Bootstrap loads build scene 1 additively; the menu opens its first panel with Play selected.
      Assert.True(EngineHost.RunUntil(() => ScreenManager.Active != null && MainMenu.Instance != null
        && ScreenManager.Active.transform.Find("MainMenu").gameObject.activeSelf, 300));
      Assert.True(EngineHost.RunUntil(() => GameSession.InitializationCompleted, 10), "frame " + Time.frameCount);

      // Return presses the selected Play button: MainMenu.Play, the fade, GameDataManager.LaunchGame.
      Input.PressKey(KeyCode.Return);
      Assert.True(EngineHost.RunUntil(() => GameSceneManager.Active != null
        && GameSceneManager.Active.StateMachine.CurrentState == GameState.Playing, 600));
      Assert.NotNull(SpawnPools.Active);

      Car car = PlayerCar.active.car;
      float start = car.BahnPosition;
      EngineHost.Frames(60);
      Assert.True(car.BahnPosition > start + 30.0f, "the car drove from " + start + " to " + car.BahnPosition);
      Assert.False(car.HasCrashed);
      Assert.Empty(EngineHost.Exceptions);
    }
    finally
    {
      EngineHost.Reset();
      if (Directory.Exists(root)) Directory.Delete(root, true);
    }
  }
}
