using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using STool;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The developer tools: screenshots, the FPS meter with its quality steps, the benchmark scene and
/// the power-up anchor editor.
/// </summary>
public class ToolTests
{
  static int[] PngSize(string file)
  {
    byte[] b = File.ReadAllBytes(file);
    return new[] { b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] };
  }

  static string[] Pngs(string folder)
  {
    return Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories)
      .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(f => f).ToArray();
  }

  [Fact]
  public void ShiftSpaceInARunPausesTheGameSavesAPngAndPutsTheGameBack()
  {
    using (var game = new TestGame())
    {
      game.StartRun();
      Assert.True(EngineHost.RunUntil(() => Time.timeScale == 1f, 30), "the run's start lock ends");
      Canvas hud = PlayerHUD_uGUI.Instance.GetComponent<Canvas>();

      Input.PressKey(KeyCode.LeftShift);
      Input.PressKey(KeyCode.Space);
      EngineHost.Frame();
      // Frozen, and the overlay canvases are drawn by the tool's UI camera.
      Assert.Equal(0f, Time.timeScale);
      Assert.Equal(RenderMode.ScreenSpaceCamera, hud.renderMode);

      EngineHost.Frames(3);
      // On a phone the window's size is captured, into the data folder's Screenshots.
      string png = Path.Combine(game.DataFolder, "Screenshots", ".", "1280x720", "1280x720_1.png");
      Assert.Equal(new[] { 1280, 720 }, PngSize(png));
      Assert.Equal(1f, Time.timeScale);
      Assert.Equal(RenderMode.ScreenSpaceOverlay, hud.renderMode);

      // From code: the same tool, the next number, and the callback once all is back.
      bool done = false;
      ScreenshotsTool.Instance.Capture(() => done = Time.timeScale == 1f);
      // A second call while it runs changes nothing: the game is not left frozen.
      ScreenshotsTool.Instance.Capture();
      Assert.True(EngineHost.RunUntil(() => done, 10));
      EngineHost.Frames(5);
      Assert.Equal(1f, Time.timeScale);
      Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(png), "1280x720_2.png")));
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void OnDesktopTheSettingsKeysSaveEachEnabledSizeInEachLanguageThenAllComesBack()
  {
    using (var game = new TestGame())
    {
      string folder = Path.Combine(game.Root, "shots");
      var settings = ScriptableObject.CreateInstance<ScreenshotsToolSettings>();
      settings.Resolutions = new[] {
        new STool.Resolution(1920, 1080) { Name = "Full HD" }, new STool.Resolution(800, 600) { Use = false },
        new STool.Resolution(8, 8), new STool.Resolution(1024, 768) };
      settings.KeysCombination = new[] { KeyCode.F12 };
      settings.Path = folder;
      Resources.Register("ScreenshotsToolSettings", settings);
      Resources.Register("Localization/en/Default", new TextAsset("\"ToolTest\" = \"Shot\";"));
      Resources.Register("Localization/de/Default", new TextAsset("\"ToolTest\" = \"Bild\";"));
      Application.platform = RuntimePlatform.WindowsPlayer;
      try
      {
        // Made from code, with the adapters beside it.
        ScreenshotsTool tool = ScreenshotsTool.Instance;
        tool.gameObject.AddComponent<ResolutionAdapter>();
        tool.gameObject.AddComponent<LanguageAdapter>();
        Animator animator = new GameObject("Animated").AddComponent<Animator>();
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        string language = Localize.getLangCode();
        EngineHost.Frame();

        Input.PressKey(KeyCode.F12);
        EngineHost.Frame();
        Assert.Equal(AnimatorUpdateMode.Normal, animator.updateMode);
        EngineHost.Frames(60);

        // Named sizes get a folder of that name; the disabled and the too small one are skipped.
        foreach (string lang in new[] { "en", "de" })
        {
          Assert.Equal(new[] { "1024x768/1024x768_1.png", "Full HD/1920x1080_1.png" }, Pngs(Path.Combine(folder, lang)));
        }
        Assert.Equal(2 * tool.GetComponent<LanguageAdapter>().Count, Pngs(folder).Length);
        Assert.Equal(new[] { 1920, 1080 }, PngSize(Path.Combine(folder, "de", "Full HD", "1920x1080_1.png")));
        Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
        Assert.Equal(language, Localize.getLangCode());
        Assert.Equal(AnimatorUpdateMode.UnscaledTime, animator.updateMode);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(EngineHost.Exceptions);
      }
      finally
      {
        Application.platform = RuntimePlatform.Android;
        Screen.SetResolution(1280, 720, true);
      }
    }
  }

  [Fact]
  public void FpsShowsTheRateEachIntervalStepsQualityOutsideARunAndKeepsMenuAndRunAverages()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      GUIText label = Object.FindObjectOfType<FPS>().GetComponent<GUIText>();
      EngineHost.Frames(30);
      Assert.Equal("30.00 FPS", label.text);
      Assert.Equal(Color.green, label.material.color);
      Assert.Equal(60, Application.targetFrameRate);

      // One interval is updateInterval, 0.4 s: 12 frames at 30 FPS.
      label.text = "";
      Assert.True(EngineHost.RunUntil(() => label.text != "", 20));
      label.text = "";
      int start = Time.frameCount;
      Assert.True(EngineHost.RunUntil(() => label.text != "", 20));
      Assert.InRange(Time.frameCount - start, 12, 13);

      // Other tests' long frames may have lowered the quality (the stand-in keeps it): start at 3.
      int before = QualitySettings.GetQualityLevel();
      QualitySettings.SetQualityLevel(3);
      EngineHost.FrameStep = 1f / 20f;
      try
      {
        // Eight slow intervals (8 x 0.4 s at 20 FPS) make the median slow: one level down.
        Assert.True(EngineHost.RunUntil(() => QualitySettings.GetQualityLevel() == 2, 8 * 8 + 8));
        Assert.Equal("20.00 FPS", label.text);
        Assert.Equal(Color.yellow, label.material.color);

        // Fast again: one level up, but not before the 5 s wait after a drop. Menu frames change
        // the menu's average only.
        float[] averages = Averages(label);
        EngineHost.FrameStep = 1f / 60f;
        start = Time.frameCount;
        Assert.True(EngineHost.RunUntil(() => QualitySettings.GetQualityLevel() == 3, 400));
        Assert.InRange(Time.frameCount - start, 5 * 60, 6 * 60);
        float[] menuAverages = Averages(label);
        Assert.True(menuAverages[1] > averages[1]);
        Assert.Equal(averages[2], menuAverages[2]);

        // In a run the frame rate is capped at 30, slow frames leave the quality as it is, and the
        // run's average moves.
        EngineHost.FrameStep = 1f / 20f;
        game.StartRun();
        EngineHost.Frames(150);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.Equal(30, Application.targetFrameRate);
        Assert.NotEqual(menuAverages[2], Averages(label)[2]);
      }
      finally
      {
        EngineHost.FrameStep = 1f / 30f;
        QualitySettings.SetQualityLevel(before);
      }
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  /// <summary>
  /// The averages (overall, menu, game, crash) as FPS logs them when it ends.
  /// </summary>
  static float[] Averages(GUIText fps)
  {
    return Averages(() => fps.SendMessage("PrintFrameStats"));
  }

  static float[] Averages(Action logging)
  {
    var log = new List<string>();
    Action<string> output = Debug.Output;
    Debug.Output = log.Add;
    logging();
    Debug.Output = output;
    return log.Single(l => l.StartsWith("[FPS] Average FPS")).Split(' ').Last().Split('/').Select(float.Parse).ToArray();
  }

  [Fact]
  public void TheBenchmarkDrivesTheRoadOverWorldTilesFastWithoutTrafficAndTotalsTheirRoad()
  {
    using (var game = new TestGame())
    {
      // Started directly, as the example does with "-- data Benchmark". Its world tiles: 20
      // straights, and 5 straights, a 15 degree bend, 5 straights.
      Program.Start(Scenes.Benchmark);
      EngineHost.Frames(60);

      BenchmarkControl control = Object.FindObjectOfType<BenchmarkControl>();
      Assert.Equal(300f + 224f, Build.Get<float>(control, "maxBahnPosition"));
      Assert.Equal(10f, Time.timeScale);
      Assert.Equal(0.5f, QualitySettings.lodBias);
      AutobahnCamera camera = control.autobahnCamera;
      Assert.InRange(camera.bahnPosition, 150f, 250f);
      Assert.NotNull(Autobahn.Instance.GetPart(camera.bahnPosition + 100f));
      Assert.Empty(Object.FindObjectsOfType<Car>());
      Assert.Empty(EngineHost.Exceptions);
      // Quitting destroys the frame-rate meter, which logs its averages: its 60 frames, none in a
      // run, took 59 frame steps (its first frame comes with its start).
      float fps = 60 / (59 * EngineHost.FrameStep);
      float[] averages = Averages(EngineHost.Quit);
      Assert.Equal(fps, averages[0], 0.01f);
      Assert.Equal(fps, averages[1], 0.01f);
      Assert.Equal(0f, averages[2]);
      Assert.Equal(0f, averages[3]);
    }
  }

  [Fact]
  public void TheAnchorEditorPreviewsAPowerUpOnTheTestCarAndSavesWhereItsPartsSitForThatModel()
  {
    using (var game = new TestGame())
    {
      // The editor scene, opened with the game's data loaded: the test car at the origin and the
      // editor with the power-up collection.
      game.StartToMenu();
      GameAssets assets = ExampleGame.Assets;
      Car testCar = null;
      EngineHost.RegisterScene("CarEditor", 12, () =>
      {
        testCar = Object.Instantiate(assets.prefabs.playerCars[0]).GetComponent<Car>();
        CarEditorScenePowerUpEditor editor = Build.Obj("PowerUpEditor").AddComponent<CarEditorScenePowerUpEditor>();
        editor.carMesh = testCar.meshTransform;
        editor.powerUps = assets.powerUps;
      });
      SceneManager.LoadScene("CarEditor");
      EngineHost.Frames(2);

      // The grid's first name, "boost": its preview, without the power-up's behaviour.
      GUI.NextSelectionGridValue = 0;
      EngineHost.Frame();
      Transform nitro = GameObject.Find("NitroLeft").transform;
      Assert.Null(nitro.parent.GetComponent<PowerUpBoost>());
      Vector3 placed = new Vector3(-0.7f, 0.6f, -2.4f);
      nitro.localPosition = placed;
      GUI.NextButtonClicked = "Save";
      EngineHost.Frame();

      PowerUpInfo boost = assets.powerUps.FindObject("boost");
      PowerUpInfo.AnchorListForModel anchors = Assert.Single(boost.anchorsForModels);
      Assert.Equal(testCar.meshTransform.name, anchors.modelId);
      Assert.Equal(placed, anchors.anchors.Single(a => a.name == "NitroLeft").position);

      // Reset gives the prefab's places back; saving again replaces the model's list.
      GUI.NextButtonClicked = "Reset";
      EngineHost.Frame();
      Assert.Equal(new Vector3(-0.6f, 0.5f, -2.2f), nitro.localPosition);
      nitro.localPosition = placed + Vector3.up;
      GUI.NextButtonClicked = "Save";
      EngineHost.Frame();
      Assert.Equal(placed + Vector3.up, Assert.Single(boost.anchorsForModels).anchors.Single(a => a.name == "NitroLeft").position);

      // Chosen again, the preview shows the saved places; a car of that model gets them too.
      GUI.NextSelectionGridValue = 1;
      EngineHost.Frame();
      GUI.NextSelectionGridValue = 0;
      EngineHost.Frame();
      Assert.Equal(placed + Vector3.up, GameObject.Find("NitroLeft").transform.localPosition);
      testCar.ReplacePowerUp(boost, testCar.GetComponent<PlayerCar>());
      Assert.Equal(placed + Vector3.up, testCar.GetComponentsInChildren<Transform>(true).Single(t => t.name == "NitroLeft").position);
      Assert.Empty(EngineHost.Exceptions);
    }
  }
}
