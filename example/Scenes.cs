using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The build's scenes as code that creates their objects and sets what the scene file holds:
	/// the bootstrap scene (build index 0) with the persistent managers, the menu (1) and the run
	/// ("Game", loaded by name through GameDataManager.LaunchGame).
	/// </summary>
	public static class Scenes
	{
		public const string Bootstrap = "Bootstrap";
		public const string Menu = "Menu";
		public const string Game = "Game";

		public static void Register(GameAssets assets)
		{
			EngineHost.RegisterScene(Bootstrap, 0, () => BuildBootstrap(assets));
			EngineHost.RegisterScene(Menu, 1, BuildMenu);
			EngineHost.RegisterScene(Game, 2, () => BuildGame(assets));
		}

		// ------------------------------------------------------------ bootstrap (0)

		static void BuildBootstrap(GameAssets assets)
		{
			Obj("Bootstrap").AddComponent<global::Bootstrap>();
			Obj("GameSession").AddComponent<GameSession>();

			GameDataLoader loader = Obj("GameDataLoader").AddComponent<GameDataLoader>();
			Set(loader, "m_GameData", assets.gameData);
			Set(loader, "m_SpawnPools", true);

			Canvas fade = Canvas("TransitionManager");
			TransitionManager transitionManager = fade.gameObject.AddComponent<TransitionManager>();
			GameObject transitionObj = Panel("Transition", fade.transform);
			transitionObj.AddComponent<Image>().color = Color.black;
			transitionObj.AddComponent<Animator>().speed = 2.0f;
			Transition transition = transitionObj.AddComponent<Transition>();
			TransitionAnimator controller = transitionObj.AddComponent<TransitionAnimator>();
			controller.blackState = StateScript("Black");
			controller.idleState = StateScript("Idle");
			transitionObj.SetActive(false);
			Set(transitionManager, "m_Transition", transition);

			Obj("AudioVolumeController").AddComponent<AudioVolumeController>();

			GameObject eventSystem = Obj("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
		}

		static StateMachineEventTrigger StateScript(string state)
		{
			StateMachineEventTrigger script = ScriptableObject.CreateInstance<StateMachineEventTrigger>();
			Set(script, "m_StateName", state);
			return script;
		}

		// ------------------------------------------------------------ menu (1)

		static void BuildMenu()
		{
			Obj("MenuSceneManager").AddComponent<MenuSceneManager>();
			MainMenu mainMenu = Obj("MainMenu").AddComponent<MainMenu>();

			Canvas canvas = Canvas("MenuCanvas");
			ScreenManager screens = canvas.gameObject.AddComponent<ScreenManager>();

			GameObject main = ScreenPanel("MainMenu", canvas.transform);
			Button play = Button("Play", main.transform, mainMenu.Play);
			Button("Cars", main.transform, () => screens.OpenPanel("CarMenu"));
			Button("Store", main.transform, () => screens.OpenPanel("Store"));
			Button("Achievements", main.transform, mainMenu.OnAchievementPressed);
			// Only Play is reached by keys: ScreenManager drops the selection when it opens a panel
			// (pointer input mode), so a key user would be left in a panel with nothing selected.
			play.navigation = new Navigation();

			foreach (string name in new[] { "CarMenu", "Store", "Achievements" })
			{
				GameObject panel = ScreenPanel(name, canvas.transform);
				Button("Back", panel.transform, () => screens.OpenPanel("MainMenu"));
			}
			mainMenu.storePanel = canvas.transform.Find("Store").gameObject;
			mainMenu.achievementsPanel = canvas.transform.Find("Achievements").gameObject;

			// The menu's own event system starts with Play selected, for keys and controllers.
			GameObject eventSystem = Obj("MenuEventSystem");
			eventSystem.AddComponent<EventSystem>().firstSelectedGameObject = play.gameObject;
			eventSystem.AddComponent<StandaloneInputModule>();
		}

		static GameObject ScreenPanel(string name, Transform parent)
		{
			GameObject panel = Panel(name, parent);
			panel.AddComponent<Animator>();
			panel.AddComponent<PanelAnimator>();
			return panel;
		}

		// ------------------------------------------------------------ game (2)

		static void BuildGame(GameAssets assets)
		{
			Prefabs prefabs = assets.prefabs;

			GameObject rig = Obj("CameraRig", null, new Vector3(0.0f, 3.5f, 0.0f));
			GameObject cameraObj = Obj("MainCamera", rig.transform);
			cameraObj.AddComponent<Camera>();
			cameraObj.AddComponent<AudioListener>();
			cameraObj.AddComponent<GameCamera>();
			Obj("CrashCamController").AddComponent<CrashCamController>();

			TerrainPart terrain = Terrain();

			Autobahn autobahn = Obj("Autobahn").AddComponent<Autobahn>();
			autobahn.partBase = prefabs.partBase;
			autobahn.partBaseStretched = prefabs.partBaseStretched;
			autobahn.partOpen = prefabs.partOpen;
			autobahn.partOpenToBase = prefabs.partOpenToBase;
			autobahn.partBaseToOpen = prefabs.partBaseToOpen;
			autobahn.partBridge = prefabs.partBridge;
			autobahn.partCurve15 = prefabs.partCurve15;
			autobahn.partCurveOpen15 = prefabs.partCurveOpen15;
			autobahn.collectables = new List<Collectable> { prefabs.coin };
			autobahn.conePrefab = prefabs.cone;
			autobahn.infoTextPrefab = prefabs.infoText;
			autobahn.terrainPart = terrain;
			autobahn.cameraObj = cameraObj;
			autobahn.backgroundPlane = Obj("BackgroundPlane");
			autobahn.backgroundPlane.layer = LayerMask.NameToLayer("Background");

			GameSceneManager manager = Obj("GameSceneManager").AddComponent<GameSceneManager>();
			Set(manager, "m_GameData", assets.gameData);
			Set(manager, "m_Autobahn", autobahn);
			Set(manager, "m_TriggerStart", true);
			Set(manager, "m_GameStartAudio", "RaceStart");

			Hud(prefabs);
			Pause();
			GameOver();
			RewardedVideo();

			Obj("Physics").AddComponent<TriggerContacts>();
		}

		/// <summary>
		/// One round of road the TerrainPart repeats: straights and two opposite 15 degree curves
		/// (the lengths Autobahn's own curve pieces have), with empty ground and no trees.
		/// </summary>
		static TerrainPart Terrain()
		{
			GameObject obj = Obj("Terrain");
			TerrainPart terrain = obj.AddComponent<TerrainPart>();
			terrain.parts = Obj("Parts", obj.transform);
			float z = 0.0f;
			string layout = "SSSSSSSSSSSSRSSSSSSSSLSSSSSS";
			for (int i = 0; i < layout.Length; ++i)
			{
				AutobahnPartInfo info = Child<AutobahnPartInfo>("Part" + i, terrain.parts.transform);
				info.transform.localPosition = new Vector3(0.0f, 0.0f, z);
				if (layout[i] != 'S')
				{
					info.curved = true;
					info.curveDegree = layout[i] == 'R' ? 15.0f : -15.0f;
					info.length = 74.0f;
					info.posExtra = 6.0f;
					info.rot = 180.0f;
				}
				z += info.length;
			}
			terrain.finalTransform = Obj("End", obj.transform, new Vector3(0.0f, 0.0f, z)).transform;
			terrain.terrain = Obj("Ground", obj.transform).transform;
			Obj("Ground0", terrain.terrain, new Vector3(0.0f, 0.0f, z * 0.5f));
			terrain.trees = Obj("Trees", obj.transform).transform;
			terrain.disableTrees = true;
			return terrain;
		}

		static void Hud(Prefabs prefabs)
		{
			Canvas canvas = Canvas("HUD");
			PlayerHUD_uGUI hud = canvas.gameObject.AddComponent<PlayerHUD_uGUI>();
			hud.playerHUDCanvasGroup = canvas.GetComponent<CanvasGroup>();
			hud.playerHUDInGame = Panel("InGame", canvas.transform);
			hud.scoreLabel = Label("Score", hud.playerHUDInGame.transform, "0");
			hud.multiplicatorLabel = Label("Multiplicator", hud.playerHUDInGame.transform, "1.00");
			hud.multiplicatorThing = Image("MultiplicatorFill", hud.playerHUDInGame.transform);
			hud.coinsLabel = Label("Coins", hud.playerHUDInGame.transform, "0");
			hud.actionButton = Button("Action", canvas.transform, hud.OnActionButtonClicked).gameObject;
			hud.dynamiteButton = Button("Dynamite", canvas.transform, hud.OnDynamiteButtonClicked).gameObject;
			hud.dynamiteLabel = Label("Count", hud.dynamiteButton.transform, "0");
			hud.SoundIceButton = Button("SoundIce", canvas.transform, null).gameObject;
			hud.pauseButton = Button("Pause", canvas.transform, hud.OnPauseButtonClicked).gameObject;

			Tooltip tooltip = Child<Tooltip>("Tooltip", canvas.transform);
			tooltip.tooltiptext = Label("Text", tooltip.transform);
			tooltip.switchLaneArrow = Image("SwitchLaneArrow", tooltip.transform);
			tooltip.switchLaneArrow.gameObject.AddComponent<Animator>();

			HitList hitList = Child<HitList>("HitList", canvas.transform);
			hitList.hitListPanel = Panel("Panel", hitList.transform);
			hitList.hitListPanelCanvasGroup = hitList.hitListPanel.AddComponent<CanvasGroup>();
			hitList.hitListItem = prefabs.hitListItem;
			hitList.rows = new[] { Panel("Row0", hitList.hitListPanel.transform), Panel("Row1", hitList.hitListPanel.transform), Panel("Row2", hitList.hitListPanel.transform) };
			hitList.UI_Cars = new List<Sprite>();

			Canvas candyCanvas = Canvas("CandyInGameUI");
			CandyInGameUI candy = candyCanvas.gameObject.AddComponent<CandyInGameUI>();
			candy.switchLaneArrow = Image("SwitchLaneArrow", candyCanvas.transform);
			candy.switchLaneArrow.gameObject.AddComponent<Animator>();
		}

		static void Pause()
		{
			GameObject obj = Obj("PauseMenu");
			PauseMenu menu = obj.AddComponent<PauseMenu>();
			Canvas canvasObj = Canvas("PauseCanvas", obj.transform);
			PauseCanvas canvas = canvasObj.gameObject.AddComponent<PauseCanvas>();
			canvas.groupFadeIn = true;
			canvas.fadeInDuration = 0.3f;
			Button resume = Button("Resume", canvas.transform, canvas.ResumeBtnClick);
			Button restart = Button("Restart", canvas.transform, canvas.RestartBtnBlick);
			Button back = Button("Back", canvas.transform, canvas.BackBtnClick);
			Chain(resume, restart, back);
			canvasObj.gameObject.SetActive(false);
			menu.canvas = canvas;
			menu.FirstSelectedGO = resume.gameObject;
		}

		static void GameOver()
		{
			GameObject obj = Obj("GameOverMenu");
			GameOverMenu menu = obj.AddComponent<GameOverMenu>();
			menu.audioId = "GameOver";
			Canvas canvasObj = Canvas("GameOverCanvas", obj.transform);
			Animator animator = canvasObj.gameObject.AddComponent<Animator>();
			animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			GameOverCanvas canvas = canvasObj.gameObject.AddComponent<GameOverCanvas>();
			canvasObj.gameObject.AddComponent<ClipEvents>();
			Transform t = canvas.transform;

			canvas.blackOutFinal = Image("BlackOutFinal", t).gameObject;
			canvas.blackOutFinal.SetActive(false);
			canvas.panelBottom = Panel("PanelBottom", t);
			canvas.panelBottom.AddComponent<Animator>();
			Text tap = Label("TapToContinue", t);
			Set(tap.gameObject.AddComponent<LocalizedText>(), "m_StringKey", "TapToContinue");
			canvas.tapToContinue = tap.gameObject;

			canvas.achievementPanel = Child<AchievementPanel>("AchievementPanel", t);
			canvas.achievementPanel.gameObject.AddComponent<Animator>();
			canvas.achievementPanel.coinsLabel = Label("Coins", canvas.achievementPanel.transform, "0");
			canvas.achievementPanel.iconImage = Image("Icon", canvas.achievementPanel.transform);

			GameObject content = Panel("Content", t);
			canvas.contentPanel = content.AddComponent<CanvasGroup>();
			canvas.gameInfoPanel = Child<GameInfoPanel>("GameInfo", content.transform);
			canvas.gameInfoPanel.damageCausedLabel = Label("DamageCaused", canvas.gameInfoPanel.transform);
			canvas.gameInfoPanel.damageTotalLabel = Label("DamageTotal", canvas.gameInfoPanel.transform);
			canvas.CoinsEarned = Label("CoinsEarned", content.transform, "0");
			Button play = Button("Play", content.transform, canvas.PlayBtnClick);
			Button back = Button("Back", content.transform, canvas.BackBtnClick);
			Button me = Button("Me", content.transform, canvas.MeBtnClick);
			Chain(play, back);
			canvas.meButton = me.GetComponent<Image>();

			canvas.kamcordPanel = Panel("KamcordPanel", t).GetComponent<RectTransform>();
			canvas.kamcordImage = Image("KamcordImage", canvas.kamcordPanel);
			canvas.spacingPanel = Panel("Spacing", t).GetComponent<RectTransform>();
			canvas.stampSound = Child<AudioSource>("StampSound", t);
			canvas.coinSound = Child<AudioSource>("CoinSound", t);
			canvas.TVOfferTryCar = Panel("TVOfferTryCar", t);
			canvas.TVOfferTryCar.SetActive(false);

			menu.canvas = canvas;
			menu.firstSelectedButton = play.gameObject;
		}

		/// <summary>
		/// The post-game video offer (GameSceneManager asks it on game over) and its "TV-Panel" among
		/// the scene's screens.
		/// </summary>
		static void RewardedVideo()
		{
			Canvas canvas = Canvas("Screens");
			ScreenManager screens = canvas.gameObject.AddComponent<ScreenManager>();
			GameObject panel = ScreenPanel("TV-Panel", screens.transform);
			TVScreen tv = panel.AddComponent<TVScreen>();
			tv.RewardAmount = Label("RewardAmount", panel.transform);
			tv.CashEarnedSound = "CashEarned";
			tv.CoinRewardAnimation = Panel("CoinReward", panel.transform).AddComponent<Animator>();
			tv.CoinRewardAnimation.gameObject.SetActive(false);
			Chain(Button("Watch", panel.transform, tv.OnPlayButton), Button("NoThanks", panel.transform, tv.OnExitButton));

			Obj("RewardedVideoController").AddComponent<RewardedVideoController>().rewardedVideoPanel = tv;
		}
	}
}
