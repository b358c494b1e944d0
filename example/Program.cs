using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Starts the game as the player does: loads scene 0 and runs the frame loop, with keys from the
	/// terminal (in real time) or from a script on standard input (frame by frame, deterministic).
	/// Prints the game's log and once a second of game time the state and what the HUD and the open
	/// panel show. On Q or at the end of input the app goes to the background and quits, which saves.
	///
	///   dotnet run --project example -- [data-folder [scene]]      (default: ./data, scene 0;
	///   scene: GameReset, loaded once scene 0 has reached the menu, or Benchmark)
	/// </summary>
	public static class Program
	{
		enum Key { Left, Right, Up, Down, A, D, W, S, Space, Return, M, Pause, Escape, Quit, Screenshot, Action }

		/// <summary>
		/// Frames a script waits after each key, and for a '.'.
		/// </summary>
		const int ksFramesAfterKey = 6;
		const int ksFramesPerDot = 30;

		/// <summary>
		/// The scenes a developer starts by name; the game loads the others itself.
		/// </summary>
		static readonly string[] msNamedScenes = { GameResetScene.kSceneName, Scenes.Benchmark };

		public static int Main(string[] args)
		{
			if (args.Length > 2 || (args.Length >= 1 && args[0].StartsWith("-")) || (args.Length == 2 && !msNamedScenes.Contains(args[1])))
			{
				return Usage();
			}
			string dataFolder = Path.GetFullPath(args.Length >= 1 ? args[0] : "data");
			Directory.CreateDirectory(dataFolder);

			UnityEngine.Debug.Output = Console.WriteLine;
			EngineHost.Reset(dataFolder);
			if (Console.IsInputRedirected)
			{
				// A script plays the same run every time.
				UnityEngine.Random.InitState(1);
			}
			ExampleGame.Register();
			Start(args.Length == 2 ? args[1] : null);
			Console.WriteLine("[host] data folder " + dataFolder + ", coins " + PlayerData.Instance.Coins.TotalValue);

			if (Console.IsInputRedirected)
			{
				RunScript(Console.In.ReadToEnd());
			}
			else
			{
				RunInteractive();
			}

			EngineHost.SetApplicationPaused(true);
			EngineHost.Quit();
			Console.WriteLine("[host] saved, coins " + PlayerData.Instance.Coins.TotalValue + ", script exceptions " + EngineHost.Exceptions.Count);
			return 0;
		}

		static int Usage()
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- [data-folder [scene]]   (scene: GameReset or Benchmark; keys: see README, section Start)");
			return 2;
		}

		/// <summary>
		/// Scene 0, as the player starts the game. GameReset is loaded once the menu is up, as the game
		/// loads it, with the session's objects from scene 0 in place. The benchmark starts on its own,
		/// as the editor plays it: it brings its data loader and frame-rate meter, and its road waits
		/// for the world tiles only while its pools are being made.
		/// </summary>
		public static void Start(string scene)
		{
			if (scene == Scenes.Benchmark)
			{
				EngineHost.LoadFirstScene(scene);
				return;
			}
			EngineHost.LoadFirstScene(0);
			if (scene != null)
			{
				while (MainMenu.Instance == null || OpenPanel() == null)
				{
					Frame();
				}
				UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
			}
		}

		// ------------------------------------------------------------ frames

		static float msNextStatus = 1.0f;
		static bool msRemoteConfigChecked = false;

		static void Frame()
		{
			EngineHost.Frame();
			if (!msRemoteConfigChecked && GameSession.InitializationCompleted)
			{
				msRemoteConfigChecked = true;
				if (RemoteConfig.SaveSample())
				{
					Console.WriteLine("[host] sample remote config saved for the install id: video offers from the next start");
				}
			}
			if (Time.unscaledTime >= msNextStatus)
			{
				msNextStatus += 1.0f;
				Console.WriteLine(Status());
			}
		}

		static void RunInteractive()
		{
			Console.WriteLine("[host] keys: arrows/A/D steer, Space tap, Return dynamite/select, M power-up, F HUD action, P/Esc pause/back, Shift+Space screenshot, Q quit");
			Stopwatch clock = Stopwatch.StartNew();
			for (long frame = 1; ; ++frame)
			{
				while (Console.KeyAvailable)
				{
					ConsoleKeyInfo info = Console.ReadKey(true);
					Key? key = info.Key == ConsoleKey.Spacebar && (info.Modifiers & ConsoleModifiers.Shift) != 0 ? Key.Screenshot : FromConsole(info.Key);
					if (key == Key.Quit)
					{
						return;
					}
					if (key.HasValue)
					{
						Press(key.Value);
					}
				}
				Frame();
				int wait = (int)(frame * EngineHost.FrameStep * 1000.0f - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					Thread.Sleep(wait);
				}
			}
		}

		static Key? FromConsole(ConsoleKey key)
		{
			switch (key)
			{
				case ConsoleKey.LeftArrow: return Key.Left;
				case ConsoleKey.RightArrow: return Key.Right;
				case ConsoleKey.UpArrow: return Key.Up;
				case ConsoleKey.DownArrow: return Key.Down;
				case ConsoleKey.A: return Key.A;
				case ConsoleKey.D: return Key.D;
				case ConsoleKey.W: return Key.W;
				case ConsoleKey.S: return Key.S;
				case ConsoleKey.Spacebar: return Key.Space;
				case ConsoleKey.Enter: return Key.Return;
				case ConsoleKey.M: return Key.M;
				case ConsoleKey.F: return Key.Action;
				case ConsoleKey.P: return Key.Pause;
				case ConsoleKey.Escape: return Key.Escape;
				case ConsoleKey.Q: return Key.Quit;
			}
			return null;
		}

		/// <summary>
		/// A script: each character is a key pressed for one frame, followed by ksFramesAfterKey
		/// frames; '.' waits a second; whitespace is ignored and '#' starts a comment. Keys: a d w s m
		/// f p q, '_' (space), and &lt;left&gt; &lt;right&gt; &lt;up&gt; &lt;down&gt; &lt;enter&gt;
		/// &lt;space&gt; &lt;esc&gt; &lt;shift+space&gt; (a screenshot), or the terminal's arrow sequences
		/// (ESC [ A..D).
		/// </summary>
		static void RunScript(string script)
		{
			foreach (Key? key in ParseScript(script))
			{
				if (key == Key.Quit)
				{
					return;
				}
				int frames = ksFramesPerDot;
				if (key.HasValue)
				{
					Press(key.Value);
					frames = 1 + ksFramesAfterKey;
				}
				for (int i = 0; i < frames; ++i)
				{
					Frame();
				}
			}
		}

		static IEnumerable<Key?> ParseScript(string s)
		{
			for (int i = 0; i < s.Length; ++i)
			{
				char c = s[i];
				if (c == '#')
				{
					while (i < s.Length && s[i] != '\n') ++i;
					continue;
				}
				if (char.IsWhiteSpace(c))
				{
					continue;
				}
				if (c == '.')
				{
					yield return null;
					continue;
				}
				if (c == '\x1b')
				{
					if (i + 2 < s.Length && s[i + 1] == '[' && "ABCD".IndexOf(s[i + 2]) >= 0)
					{
						yield return new[] { Key.Up, Key.Down, Key.Right, Key.Left }["ABCD".IndexOf(s[i + 2])];
						i += 2;
					}
					else
					{
						yield return Key.Escape;
					}
					continue;
				}
				if (c == '<')
				{
					int end = s.IndexOf('>', i);
					if (end < 0)
					{
						throw new FormatException("script: '<' without '>' at " + i);
					}
					string name = s.Substring(i + 1, end - i - 1).ToLowerInvariant();
					i = end;
					switch (name)
					{
						case "left": yield return Key.Left; break;
						case "right": yield return Key.Right; break;
						case "up": yield return Key.Up; break;
						case "down": yield return Key.Down; break;
						case "enter": case "return": yield return Key.Return; break;
						case "space": yield return Key.Space; break;
						case "esc": case "escape": yield return Key.Escape; break;
						case "shift+space": yield return Key.Screenshot; break;
						default: throw new FormatException("script: unknown key <" + name + ">");
					}
					continue;
				}
				switch (char.ToLowerInvariant(c))
				{
					case 'a': yield return Key.A; break;
					case 'd': yield return Key.D; break;
					case 'w': yield return Key.W; break;
					case 's': yield return Key.S; break;
					case 'm': yield return Key.M; break;
					case 'f': yield return Key.Action; break;
					case 'p': yield return Key.Pause; break;
					case 'q': yield return Key.Quit; break;
					case '_': yield return Key.Space; break;
					default: throw new FormatException("script: unknown key '" + c + "'");
				}
			}
		}

		// ------------------------------------------------------------ input

		/// <summary>
		/// The key is down for the next frame, on the keyboard and on the controller where one has the
		/// same button; the scripts read either.
		/// </summary>
		static void Press(Key key)
		{
			InputDevice device = InputManager.ActiveDevice;
			switch (key)
			{
				case Key.Left: UnityEngine.Input.PressKey(KeyCode.LeftArrow); device.Press(InputControlType.DPadLeft); break;
				case Key.Right: UnityEngine.Input.PressKey(KeyCode.RightArrow); device.Press(InputControlType.DPadRight); break;
				case Key.Up: UnityEngine.Input.PressKey(KeyCode.UpArrow); device.Press(InputControlType.DPadUp); break;
				case Key.Down: UnityEngine.Input.PressKey(KeyCode.DownArrow); device.Press(InputControlType.DPadDown); break;
				case Key.A: UnityEngine.Input.PressKey(KeyCode.A); break;
				case Key.D: UnityEngine.Input.PressKey(KeyCode.D); break;
				case Key.W: UnityEngine.Input.PressKey(KeyCode.W); break;
				case Key.S: UnityEngine.Input.PressKey(KeyCode.S); break;
				case Key.Space: UnityEngine.Input.PressKey(KeyCode.Space); break;
				case Key.Return: UnityEngine.Input.PressKey(KeyCode.Return); break;
				case Key.M: UnityEngine.Input.PressKey(KeyCode.M); break;
				case Key.Action:
					// The HUD's action button, the power-up's button on a phone (the Hackervan's hack
					// has no key of its own).
					if (PlayerHUD_uGUI.Instance != null)
					{
						Tap(PlayerHUD_uGUI.Instance.actionButton);
					}
					break;
				case Key.Screenshot: UnityEngine.Input.PressKey(KeyCode.LeftShift); UnityEngine.Input.PressKey(KeyCode.Space); break;
				case Key.Pause:
				case Key.Escape:
					// Nothing in the game pauses on a key: in a run the player taps the HUD's pause
					// button, in a menu panel its Back button; elsewhere it is the back key (Escape,
					// the controller's B).
					if (GameSceneManager.Active != null && GameSceneManager.Active.StateMachine.CurrentState == GameState.Playing &&
						!GameSceneManager.Paused && PlayerHUD_uGUI.Instance != null)
					{
						Tap(PlayerHUD_uGUI.Instance.pauseButton);
					}
					else
					{
						Animator open = GameSceneManager.Active == null ? OpenPanel() : null;
						if (open != null && open.transform.Find("Back") != null)
						{
							Tap(open.transform.Find("Back").gameObject);
						}
						UnityEngine.Input.PressKey(KeyCode.Escape);
						device.Press(InputControlType.Action2);
					}
					break;
			}
		}

		/// <summary>
		/// A finger on an on-screen button: the click the event system would route to it.
		/// </summary>
		static void Tap(GameObject button)
		{
			EventSystem eventSystem = EventSystem.current;
			if (button != null && eventSystem != null)
			{
				ExecuteEvents.Execute(button, new PointerEventData(eventSystem), ExecuteEvents.pointerClickHandler);
			}
		}

		// ------------------------------------------------------------ status

		static string Status()
		{
			string time = string.Format("[{0,6:0.0}s] ", Time.unscaledTime);
			GameSceneManager game = GameSceneManager.Active;
			PlayerHUD_uGUI hud = PlayerHUD_uGUI.Instance;
			if (game != null && hud != null)
			{
				string state = game.StateMachine.CurrentState.ToString() + (GameSceneManager.Paused ? " (paused)" : "");
				PlayerCar player = PlayerCar.active;
				string car = player == null ? "" : string.Format(" | lane {0} at {1:0} m, {2:0} m/s{3}",
					player.car.Lane, player.car.BahnPosition, player.car.speed, player.car.HasCrashed ? ", crashed" : "");
				Tooltip hint = Tooltip.Instance;
				return time + "Game " + state + car + " | score " + hud.scoreLabel.text + " x" + hud.multiplicatorLabel.text +
					" coins " + hud.coinsLabel.text + " dynamite " + hud.dynamiteLabel.text +
					(hint != null && hint.tooltiptext != null && hint.tooltiptext.enabled && hint.tooltiptext.gameObject.activeInHierarchy ? " | hint \"" + hint.tooltip + "\"" : "") +
					(game.StateMachine.CurrentState == GameState.GameOver ? " | balance " + PlayerData.Instance.Coins.TotalValue : "") + Texts() + Selection();
			}
			ScreenManager screens = ScreenManager.Active;
			if (screens != null && MainMenu.Instance != null)
			{
				Animator open = OpenPanel();
				UnlockPanel unlocks = open != null ? open.GetComponentInChildren<UnlockPanel>() : null;
				IUnlockable item = unlocks != null ? unlocks.SelectedItem : null;
				return time + "Menu panel " + (open != null ? open.name : "-") + " | coins " + PlayerData.Instance.Coins.TotalValue +
					(GameSettings.Muted ? " | sound off" : "") + (item != null ? " | item " + item.key + (Unlockable.IsUnlocked(item) ? " owned" : "") : "") + Texts() + Selection();
			}
			BenchmarkControl benchmark = UnityEngine.Object.FindObjectOfType<BenchmarkControl>();
			FPS fps = UnityEngine.Object.FindObjectOfType<FPS>();
			if (benchmark != null && fps != null)
			{
				return time + string.Format("Benchmark | camera at {0:0} m | {1}", benchmark.autobahnCamera.bahnPosition, fps.GetComponent<GUIText>().text);
			}
			return time + "Loading";
		}

		/// <summary>
		/// The texts of the open panel: the pause or game-over screen, else the one the screen
		/// manager has open.
		/// </summary>
		static string Texts()
		{
			PauseMenu pause = UnityEngine.Object.FindObjectOfType<PauseMenu>();
			Component open = pause != null && pause.canvas != null && pause.canvas.gameObject.activeInHierarchy ? pause.canvas :
				GameOverMenu.Active != null && GameOverMenu.Active.canvas != null && GameOverMenu.Active.canvas.gameObject.activeInHierarchy ? GameOverMenu.Active.canvas :
				OpenPanel();
			return open != null ? Texts(open.GetComponentsInChildren<Text>()) : "";
		}

		/// <summary>The panel the screen manager has open, if any.</summary>
		static Animator OpenPanel()
		{
			return ScreenManager.Active != null ? Build.Get<Animator>(ScreenManager.Active, "m_Open") : null;
		}

		/// <summary>
		/// What the open panels show: a copy (a store row or tile) as its texts, any other label as
		/// its name and text; a button's caption only where the game has set it (a price).
		/// </summary>
		static string Texts(IEnumerable<Text> texts)
		{
			string shown = string.Join(", ", texts.Where(text => text.text != "" && text.text != Name(text.transform.parent))
				.GroupBy(text => text.transform.parent.name.EndsWith("(Clone)") ? text.transform.parent : text.transform)
				.Select(group => group.Key == group.First().transform ? Name(group.Key.name == "Text" ? group.Key.parent : group.Key) + " " + group.First().text
					: string.Join(" ", group.Select(text => text.text))));
			return shown != "" ? " | " + shown : "";
		}

		static string Name(Transform t)
		{
			return t.name.Replace("(Clone)", "");
		}

		/// <summary>
		/// The button that Return (and the arrows) act on, if any: a car menu slot as its item, a
		/// store tile with its texts.
		/// </summary>
		static string Selection()
		{
			GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
			UnlockPanelItem slot = selected != null ? selected.GetComponent<UnlockPanelItem>() : null;
			return selected == null || !selected.activeInHierarchy ? "" : " | selected " + (slot != null && slot.item.Value != null ? "slot " + slot.item.Value.key :
				Name(selected.transform) + (selected.name.EndsWith("(Clone)") ? Texts(selected.GetComponentsInChildren<Text>()).Replace(" |", "") : ""));
		}
	}
}
