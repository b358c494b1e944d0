using System;
using UnityEngine;
using Xunit;

public class StartTests
{
  [Fact]
  public void SceneZeroOpensTheMenuAndPlayStartsARunThatDrives()
  {
    using (var game = new TestGame())
    {
      // Bootstrap loads build scene 1 additively; the menu opens its first panel with Play selected.
      game.StartToMenu();
      Assert.True(EngineHost.RunUntil(() => GameSession.InitializationCompleted, 10), "frame " + Time.frameCount);

      // Return presses the selected Play button: MainMenu.Play, the fade, GameDataManager.LaunchGame.
      PlayerCar playerCar = game.StartRun();
      Assert.NotNull(SpawnPools.Active);

      Car car = playerCar.car;
      float start = car.BahnPosition;
      EngineHost.Frames(60);
      Assert.True(car.BahnPosition > start + 30.0f, "the car drove from " + start + " to " + car.BahnPosition);
      Assert.False(car.HasCrashed);
      Assert.Empty(EngineHost.Exceptions);
    }
  }
}
