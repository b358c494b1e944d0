using System;
using System.Text;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Pause, the game-over screen, menu navigation, sound settings, localized texts and tooltips, each
/// from its start in the example's scenes.
/// </summary>
public class MenuTests
{
  static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

  /// <summary>A finger on an on-screen button, as the example's host taps it.</summary>
  static void Tap(GameObject button)
  {
    ExecuteEvents.Execute(button, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
  }

  static void Press(KeyCode key)
  {
    Input.PressKey(key);
    EngineHost.Frames(3);
  }

  static void Press(InputControlType control)
  {
    InputManager.ActiveDevice.Press(control);
    EngineHost.Frames(3);
  }

  static PauseMenu PauseMenu { get { return Object.FindObjectOfType<PauseMenu>(); } }

  static GameObject Fade { get { return Object.FindObjectOfType<TransitionManager>().transform.Find("Transition").gameObject; } }

  /// <summary>
  /// Until a new run takes input: playing, the fade gone and the HUD up (it takes taps once the car
  /// has scored its first metres).
  /// </summary>
  static PlayerCar Running(PlayerCar previous = null)
  {
    Assert.True(EngineHost.RunUntil(() => GameSceneManager.GameStarted && PlayerCar.active != null && PlayerCar.active != previous
      && !Fade.activeSelf && PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable, 600), "running");
    return PlayerCar.active;
  }

  /// <summary>Play in the menu.</summary>
  static PlayerCar StartRun(TestGame game)
  {
    game.StartRun();
    return Running();
  }

  /// <summary>The run collects a coin, then the player's car crashes; until the game-over screen is up.</summary>
  static PlayerCar RunToGameOver(TestGame game)
  {
    PlayerCar player = StartRun(game);
    // Out of the tutorial (lanes 3 and 2), on until a coin.
    Press(KeyCode.LeftArrow);
    EngineHost.Frames(20);
    Press(KeyCode.LeftArrow);
    Assert.True(EngineHost.RunUntil(() => player.coinsCollected > 0, 900), "a coin");
    player.car.Crash(1.0f);
    Assert.True(EngineHost.RunUntil(() => GameOverMenu.Active.visible && Selected != null, 600), "game over");
    return player;
  }

  /// <summary>In the menu with the panel open and the fade gone.</summary>
  static bool MenuPanelOpen(string name)
  {
    return MainMenu.Instance != null && ScreenManager.Active != null && GameSceneManager.Active == null && !Fade.activeSelf
      && ScreenManager.Active.transform.Find(name).gameObject.activeSelf
      && ScreenManager.Active.transform.Find(name).GetComponent<Animator>().GetBool("Open");
  }

  // ------------------------------------------------------------ 1. pause

  [Fact]
  public void PauseButtonStopsTheRunUntilResume()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartRun(game);
      Tap(PlayerHUD_uGUI.Instance.pauseButton);
      EngineHost.Frame();
      Assert.True(GameSceneManager.Paused);
      Assert.Equal(0.0f, Time.timeScale);
      Assert.True(PauseMenu.canvas.gameObject.activeSelf);

      // The canvas fades in and selects Resume; Return presses it.
      float at = player.car.BahnPosition;
      Assert.True(EngineHost.RunUntil(() => Selected == PauseMenu.FirstSelectedGO, 60), "Resume selected");
      Assert.Equal(at, player.car.BahnPosition);
      Press(KeyCode.Return);
      Assert.True(EngineHost.RunUntil(() => !PauseMenu.canvas.gameObject.activeSelf, 60), "canvas hidden");
      Assert.False(GameSceneManager.Paused);
      Assert.Equal(1.0f, Time.timeScale);
      EngineHost.Frames(30);
      Assert.True(player.car.BahnPosition > at + 20.0f);

      // The app going to the background pauses; coming back stays paused until Escape, the back key.
      EngineHost.SetApplicationPaused(true);
      EngineHost.SetApplicationPaused(false);
      EngineHost.Frames(30);
      Assert.True(GameSceneManager.Paused);
      Press(KeyCode.Escape);
      Assert.True(EngineHost.RunUntil(() => !GameSceneManager.Paused, 60), "resumed by Escape");
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void PauseRestartStartsANewRunBackGoesToTheMenuAndThePanelVariantHomeToTheCarMenu()
  {
    using (var game = new TestGame())
    {
      PlayerCar first = StartRun(game);

      // The controller's pause button is the back key of the pause canvas, once in each pause.
      for (int i = 0; i < 2; ++i)
      {
        Tap(PlayerHUD_uGUI.Instance.pauseButton);
        Assert.True(EngineHost.RunUntil(() => Selected == PauseMenu.FirstSelectedGO, 60));
        Press(InputControlType.Pause);
        Assert.True(EngineHost.RunUntil(() => !GameSceneManager.Paused, 60), "back key " + i);
      }

      // Restart: the fade, and a new run with time running.
      Tap(PlayerHUD_uGUI.Instance.pauseButton);
      Assert.True(EngineHost.RunUntil(() => Selected == PauseMenu.FirstSelectedGO, 60));
      Press(KeyCode.DownArrow);
      Assert.Equal("Restart", Selected.name);
      Press(KeyCode.Return);
      Assert.True(EngineHost.RunUntil(() => Fade.activeSelf, 10));
      Running(first);
      Assert.False(GameSceneManager.Paused);
      Assert.Equal(1.0f, Time.timeScale);

      // Back: the main menu.
      Tap(PlayerHUD_uGUI.Instance.pauseButton);
      Assert.True(EngineHost.RunUntil(() => Selected == PauseMenu.FirstSelectedGO, 60));
      Press(KeyCode.DownArrow);
      Press(KeyCode.DownArrow);
      Press(KeyCode.Return);
      Assert.True(EngineHost.RunUntil(() => MainMenu.Instance != null && GameSceneManager.Active == null, 300), "menu");
      Assert.Equal(1.0f, Time.timeScale);
      // Play while the fade is still on is refused; once it is gone, Play works.
      Press(KeyCode.Return);
      Assert.True(Fade.activeSelf);
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("MainMenu"), 60), "fade gone");

      // Without its canvas the pause menu opens the "PauseMenu" screen with the run's stats; Home
      // goes to the menu's car panel.
      PlayerCar player = StartRun(game);
      EngineHost.Frames(30);
      PauseMenu.canvas = null;
      Tap(PlayerHUD_uGUI.Instance.pauseButton);
      EngineHost.Frames(3);
      PauseScreen screen = Object.FindObjectOfType<PauseScreen>();
      Assert.True(GameSceneManager.Paused);
      Assert.Equal(string.Format("{0:#,0}", (long)player.damageCaused.Value), screen.damageCausedText.text);
      Assert.Equal(player.crashesTotal.ToString(), screen.crashesCausedText.text);
      Tap(screen.transform.Find("Home").gameObject);
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("CarMenu"), 300), "car menu");
      Assert.Equal(1.0f, Time.timeScale);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ------------------------------------------------------------ 2. game over

  [Fact]
  public void GameOverShowsTheRunsScoreAndCoinsAndPlayStartsANewRun()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = RunToGameOver(game);
      GameOverCanvas canvas = GameOverMenu.Active.canvas;
      EngineHost.Frames(30);
      Assert.True(canvas.contentPanel.gameObject.activeSelf);
      Assert.Equal(((long)player.coinsCollected + player.coinsEarnedInGame).ToString(), canvas.CoinsEarned.text);
      Assert.NotEqual("0", canvas.CoinsEarned.text);
      Assert.Equal(string.Format("$ {0:#,0}", (long)player.damageCaused.Value), canvas.gameInfoPanel.damageCausedLabel.text);

      // Play is selected: Return starts the next run.
      Assert.Equal("Play", Selected.name);
      Press(KeyCode.Return);
      Running(player);
      Assert.Equal(1.0f, Time.timeScale);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void GameOverBackGoesToTheMenuAndThePanelVariantHomeToTheCarMenuOnce()
  {
    using (var game = new TestGame())
    {
      RunToGameOver(game);
      Press(KeyCode.Escape);
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("MainMenu"), 300), "menu");

      // Without its canvas the game-over menu opens the "GameOver" screen: the run's stats, and
      // Home (twice in a row: one fade, one load) to the car panel.
      StartRun(game);
      GameOverMenu.Active.canvas = null;
      PlayerCar player = PlayerCar.active;
      player.car.Crash(1.0f);
      GameOverScreen screen = null;
      Assert.True(EngineHost.RunUntil(() => (screen = Object.FindObjectOfType<GameOverScreen>()) != null, 600), "game-over screen");
      Assert.Equal((player.crashesTotal + 1).ToString(), screen.crashesCausedText.text);
      Assert.Equal(string.Format("{0:#,0}", PlayerData.Instance.BestCrash.ValueLong), screen.mostDamageCausedText.text);
      int loads = 0;
      SceneManager.sceneLoaded += (scene, mode) => ++loads;
      Tap(screen.transform.Find("Home").gameObject);
      Tap(screen.transform.Find("Home").gameObject);
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("CarMenu"), 300), "car menu");
      EngineHost.Frames(60);
      Assert.Equal(1, loads);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ------------------------------------------------------------ 3. menu navigation

  [Fact]
  public void MenuOpensItsFirstPanelAndPanelsOpenAndCloseByName()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      ScreenManager screens = ScreenManager.Active;
      Transform main = screens.transform.Find("MainMenu");
      Assert.True(MenuPanelOpen("MainMenu"));
      Assert.Equal("Play", Selected.name);

      // Cars opens its panel; the main panel closes and is hidden once its "Closed" state is reached.
      Tap(main.Find("Cars").gameObject);
      EngineHost.Frames(3);
      Assert.True(MenuPanelOpen("CarMenu"));
      Assert.False(main.gameObject.activeSelf);
      Tap(screens.transform.Find("CarMenu/Back").gameObject);
      EngineHost.Frames(3);
      Assert.True(MenuPanelOpen("MainMenu"));
      screens.GoBackOneScreen();
      EngineHost.Frames(3);
      Assert.True(MenuPanelOpen("CarMenu"));
      Assert.Null(screens.OpenPanel("NoSuchPanel"));

      // A panel asked for on the way back to the menu opens once; the next menu opens the main panel.
      MenuSceneManager.initiallyOpen = "Store";
      GameDataManager.Active.LaunchMenu();
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("Store"), 60), "store");
      GameDataManager.Active.LaunchMenu();
      Assert.True(EngineHost.RunUntil(() => MenuPanelOpen("MainMenu"), 60), "main menu");
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void APanelOpenedAfterKeysKeepsItsFirstSelectionAndAfterAPointerPressNone()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      Press(KeyCode.DownArrow);
      Press(KeyCode.Return);
      Assert.True(MenuPanelOpen("CarMenu"));
      Assert.Equal("Back", Selected.name);

      // A finger presses the car menu's Back button: the main menu opens with nothing selected.
      Input.PressKey(KeyCode.Mouse0);
      EngineHost.Frame();
      Tap(Selected);
      EngineHost.Frames(3);
      Assert.True(MenuPanelOpen("MainMenu"));
      Assert.Null(Selected);
    }
  }

  [Fact]
  public void PlayFadesToBlackLoadsTheRunBehindItAndFadesBackOnceItRuns()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      Press(KeyCode.Return);
      Animator fade = Fade.GetComponent<Animator>();
      Assert.True(fade.GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
      Assert.True(EngineHost.RunUntil(() => GameSceneManager.Active != null, 60), "game scene");
      Assert.True(fade.GetCurrentAnimatorStateInfo(0).IsName("Black"));
      Assert.True(EngineHost.RunUntil(() => fade.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"), 60), "fade in");
      Assert.True(GameSceneManager.GameStarted);
      Assert.True(EngineHost.RunUntil(() => !Fade.activeSelf, 60), "fade gone");
    }
  }

  [Fact]
  public void TabsShowTheActivePageAndNoneWhileNotInteractable()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // The example's menu has no tabbed screen: two tabs as the code expects them.
      GameObject root = new GameObject("Tabs");
      root.SetActive(false);
      TabController tabs = root.AddComponent<TabController>();
      TabPage[] pages = new TabPage[2];
      for (int i = 0; i < 2; ++i)
      {
        GameObject tab = new GameObject("Tab" + i, typeof(RectTransform), typeof(Image), typeof(Button));
        tab.transform.SetParent(tabs.transform, false);
        pages[i] = tab.AddComponent<TabPage>();
        pages[i].controller = tabs;
        pages[i].icon = new GameObject("Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        pages[i].page = new GameObject("Page" + i);
      }
      root.SetActive(true);
      EngineHost.Frames(2);
      Assert.Equal(pages[0], tabs.activePage.Value);
      Assert.True(pages[0].page.activeSelf);
      Assert.False(pages[1].page.activeSelf);

      Tap(pages[1].gameObject);
      Assert.True(pages[1].page.activeSelf);
      Assert.False(pages[0].page.activeSelf);

      tabs.interactable.Value = false;
      Assert.False(pages[1].page.activeSelf);
      Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1.0f), pages[1].icon.color);
      Tap(pages[0].gameObject);
      Assert.Equal(pages[1], tabs.activePage.Value);
    }
  }

  [Fact]
  public void TvRemoteMovesTheSelectionInAPanelTheScreenManagerOpens()
  {
    BundleVersionBindings.IsDeviceTV = true;
    try
    {
      using (var game = new TestGame())
      {
        // A TV build's event systems carry the remote's module; a 3D button follows the selection.
        game.StartToMenu();
        EventSystem.current.gameObject.AddComponent<ATVRemoteInputModule>();
        GameObject cube = new GameObject("PlayTile", typeof(MeshRenderer));
        cube.AddComponent<TVUIButton>().button = Selected;
        EngineHost.Frames(10);
        Assert.Equal(1.1f, cube.transform.localScale.x, 3);
        Press(InputControlType.DPadDown);
        Assert.Equal("Cars", Selected.name);
        EngineHost.Frames(10);
        Assert.Equal(1.0f, cube.transform.localScale.x, 3);
        Press(InputControlType.DPadUp);
        StartRun(game);

        // A TV has no pause button in the HUD: the app going to the background pauses, and the pause
        // menu without its canvas opens its screen with Play selected.
        EventSystem.current.gameObject.AddComponent<ATVRemoteInputModule>();
        PauseMenu.canvas = null;
        Transform panel = ScreenManager.Active.transform.Find("PauseMenu");
        TiltableSprite tile = panel.Find("Restart").gameObject.AddComponent<TiltableSprite>();
        EngineHost.SetApplicationPaused(true);
        EngineHost.Frames(3);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("Play", Selected.name);

        // A drag on the remote's touch surface tilts the selected tile.
        Press(InputControlType.DPadDown);
        Assert.Equal("Restart", Selected.name);
        Input.SetTouches(new Touch { position = new Vector2(100.0f, 100.0f) });
        EngineHost.Frame();
        Input.SetTouches(new Touch { position = new Vector2(484.0f, 100.0f) });
        EngineHost.Frames(3);
        Input.SetTouches();
        Assert.True(tile.TiltX > 0.4f, "tilt " + tile.TiltX);
        Assert.True(tile.transform.localRotation.eulerAngles.y > 5.0f);

        Press(InputControlType.DPadDown);
        Assert.Equal("Home", Selected.name);
        Press(InputControlType.DPadUp);
        Press(InputControlType.DPadUp);
        Press(InputControlType.Action1);
        Assert.True(EngineHost.RunUntil(() => !GameSceneManager.Paused, 60), "resumed");
        Assert.Empty(EngineHost.Exceptions);
      }
    }
    finally
    {
      BundleVersionBindings.IsDeviceTV = false;
    }
  }

  // ------------------------------------------------------------ 4. sound

  [Fact]
  public void SoundSwitchMutesTheListenerAndStaysOffAfterARestart()
  {
    using (var first = new TestGame())
    {
      first.StartToMenu();
      Assert.Equal(1.0f, AudioListener.volume);
      // Down from Play past Cars, Store and Achievements selects the sound switch; Return turns it off.
      for (int i = 0; i < 4; ++i) Press(KeyCode.DownArrow);
      Toggle sound = Selected.GetComponent<Toggle>();
      Assert.True(sound.isOn);
      Press(KeyCode.Return);
      Assert.False(sound.isOn);
      Assert.True(GameSettings.Muted);
      Assert.Equal(0.0f, AudioListener.volume);
      EngineHost.SetApplicationPaused(true);
      EngineHost.Quit();

      // A second start on the same data.
      var game = new TestGame(first.DataFolder);
      game.StartToMenu();
      Assert.True(GameSettings.Muted);
      Assert.Equal(0.0f, AudioListener.volume);
      sound = ScreenManager.Active.transform.Find("MainMenu/Sound").GetComponent<Toggle>();
      Assert.False(sound.isOn);
      Tap(sound.gameObject);
      Assert.False(GameSettings.Muted);
      Assert.Equal(1.0f, AudioListener.volume);
    }
  }

  [Fact]
  public void IceTruckMusicButtonSwitchesTheTrucksMusic()
  {
    using (var game = new TestGame())
    {
      PlayerCar player = StartRun(game);
      // The example has no ice truck: the player's car becomes one.
      IceTruck truck = player.gameObject.AddComponent<IceTruck>();
      truck.music = player.gameObject.AddComponent<AudioSource>();
      GameObject button = PlayerHUD_uGUI.Instance.SoundIceButton;
      Assert.True(EngineHost.RunUntil(() => button.activeSelf, 30), "button shown");
      EngineHost.Frames(2);
      Assert.Equal(0.5f, truck.music.volume);
      Tap(button);
      EngineHost.Frame();
      Assert.True(GameSettings.IceMuted);
      Assert.Equal(0.0f, truck.music.volume);
      Tap(button);
      EngineHost.Frame();
      Assert.Equal(0.5f, truck.music.volume);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  // ------------------------------------------------------------ 5. localized texts

  /// <summary>
  /// As at a new start of the app on a phone set to this language: Localize resolves the language
  /// at its first lookup.
  /// </summary>
  static void NewStartIn(SystemLanguage language)
  {
    Application.systemLanguage = language;
    Localize.setLanguageCode("none");
  }

  [Fact]
  public void TextsComeInTheSystemLanguageOverEnglishElseTheKey()
  {
    try
    {
      using (var game = new TestGame())
      {
        // A German string file with one of the tooltips.
        NewStartIn(SystemLanguage.German);
        Resources.Register("Localization/de/Default", new TextAsset("// Deutsch\n\"MoveTooltip\" = \"Wische, um die Spur zu wechseln\";\n"));
        StartRun(game);
        Assert.Equal("Wische, um die Spur zu wechseln", Tooltip.Instance.tooltip);
        // A label with its string key, as a scene holds it.
        GameObject label = new GameObject("Label", typeof(RectTransform), typeof(Text));
        label.SetActive(false);
        Example.Build.Set(label.AddComponent<LocalizedText>(), "m_StringKey", "TapToContinue");
        label.SetActive(true);
        Assert.Equal("Tap to continue", label.GetComponent<Text>().text);
        Assert.Equal("Tap to continue", "TapToContinue".l());
        Assert.Equal("Watch a video for free coins", "TVOffersText_Coins".l("Offers"));
        Assert.Equal("NoSuchText", "NoSuchText".l());
      }
    }
    finally
    {
      NewStartIn(SystemLanguage.English);
    }
  }

  [Fact]
  public void ServerStringsForTheLanguageWinFromTheFirstLookup()
  {
    try
    {
      using (var game = new TestGame())
      {
        game.StartToMenu();
        // The server's vars block (stored, not compressed) with texts for German.
        byte[] json = Encoding.UTF8.GetBytes("{\"Strings\":{\"_lang\":\"de\",\"Default\":{\"MoveTooltip\":\"Spur wechseln!\"}}}");
        byte[] block = new byte[5 + json.Length];
        new byte[] { (byte)'Z', (byte)'V', 0, (byte)(json.Length >> 8), (byte)json.Length }.CopyTo(block, 0);
        json.CopyTo(block, 5);
        GameVars.Update(Convert.ToBase64String(block));
        NewStartIn(SystemLanguage.German);
        Assert.Equal("Spur wechseln!", "MoveTooltip".l());
        // Texts for another language stay unused.
        NewStartIn(SystemLanguage.English);
        Assert.Equal("Swipe left or right to change lanes", "MoveTooltip".l());
      }
    }
    finally
    {
      GameVars.Update("");
      NewStartIn(SystemLanguage.English);
    }
  }

  // ------------------------------------------------------------ 6. tooltips

  [Fact]
  public void HintsStayUntilTheirFirstUseAndTheLaneArrowUntilTheTutorialEnds()
  {
    using (var game = new TestGame())
    {
      // A crash before any lane change hides the hint without counting it.
      PlayerCar player = StartRun(game);
      Tooltip tooltip = Tooltip.Instance;
      EngineHost.Frames(2);
      Assert.Equal("Swipe left or right to change lanes", tooltip.tooltiptext.text);
      Assert.True(tooltip.tooltiptext.enabled);
      Assert.True(tooltip.switchLaneArrow.gameObject.activeSelf);
      player.car.Crash(1.0f);
      EngineHost.Frames(2);
      Assert.True(tooltip.tooltiptext == null);

      // The first run again: the hint shows until the first lane change; the arrow stays (switching
      // sides) until the tutorial ends with the second.
      GameDataManager.Active.LaunchGame();
      player = Running(player);
      tooltip = Tooltip.Instance;
      Assert.Equal("Swipe left or right to change lanes", tooltip.tooltip);
      Press(KeyCode.LeftArrow);
      Assert.True(tooltip.tooltiptext == null);
      Assert.Equal(1, PlayerPrefs.GetInt("MoveTooltip"));
      Assert.True(tooltip.switchLaneArrow.gameObject.activeSelf);
      EngineHost.Frames(20);
      Press(KeyCode.LeftArrow);
      EngineHost.Frames(20);
      Assert.False(tooltip.switchLaneArrow.gameObject.activeSelf);

      // The next run shows no hint.
      GameDataManager.Active.LaunchGame();
      player = Running(player);
      Assert.Null(Tooltip.Instance.tooltip);
      Assert.False(Tooltip.Instance.gameObject.activeSelf);

      Assert.Empty(EngineHost.Exceptions);
    }
  }
}
