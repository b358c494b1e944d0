using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The build's scenes as code that creates their objects and sets what the scene file holds:
	/// the bootstrap scene (build index 0) with the persistent managers, the menu (1), the run
	/// ("Game", loaded by name through GameDataManager.LaunchGame), and those a developer starts
	/// directly: "GameReset" (progress reset) and "Benchmark" (over the "WorldTiles").
	/// </summary>
	public static class Scenes
	{
		public const string Bootstrap = "Bootstrap";
		public const string Menu = "Menu";
		public const string Game = "Game";
		public const string WorldTiles = "WorldTiles";
		public const string Benchmark = "Benchmark";

		public static void Register(GameAssets assets)
		{
			EngineHost.RegisterScene(Bootstrap, 0, () => BuildBootstrap(assets));
			EngineHost.RegisterScene(Menu, 1, BuildMenu);
			EngineHost.RegisterScene(Game, 2, () => BuildGame(assets));
			EngineHost.RegisterScene(GameResetScene.kSceneName, 3, () => BuildGameReset(assets));

			// Started directly by a developer: the benchmark over the world tiles.
			EngineHost.RegisterScene(WorldTiles, 4, BuildWorldTiles);
			EngineHost.RegisterScene(Benchmark, 5, () => BuildBenchmark(assets));
		}

		// ------------------------------------------------------------ bootstrap (0)

		static void BuildBootstrap(GameAssets assets)
		{
			Obj("Bootstrap").AddComponent<global::Bootstrap>();
			Obj("GameSession").AddComponent<GameSession>();
			Obj("SocialManagerLegacy").AddComponent<SocialManagerLegacy>();

			DataLoader(assets);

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

			// Kept for the whole session with the other bootstrap objects: the frame-rate meter and
			// the screenshot tool (Shift+Space).
			GameObject fps = Obj("FPS");
			fps.AddComponent<GUIText>();
			fps.AddComponent<FPS>();
			GameObject screenshots = Obj("ScreenshotsTool");
			screenshots.AddComponent<STool.ScreenshotsTool>();
			screenshots.AddComponent<STool.ResolutionAdapter>();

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
			Button cars = Button("Cars", main.transform, () => screens.OpenPanel("CarMenu"));
			Button store = Button("Store", main.transform, () => screens.OpenPanel("Store"));
			Button achievements = Button("Achievements", main.transform, mainMenu.OnAchievementPressed);
			Label("Coins", main.transform).gameObject.AddComponent<PlayerBalanceLabel>().key = "coins";
			Label("Dynamite", main.transform).gameObject.AddComponent<PlayerBalanceSubscription>().statsKey = "dynamite";
			// The sound switch (PlayerPrefsManager.Muted).
			GameObject soundObj = Panel("Sound", main.transform);
			soundObj.AddComponent<Image>();
			Toggle sound = soundObj.AddComponent<Toggle>();
			soundObj.AddComponent<SoundToggle>();
			Label("Text", soundObj.transform, "Sound");
			Chain(play, cars, store, achievements, sound);

			foreach (string name in new[] { "CarMenu", "Store", "Achievements" })
			{
				GameObject panel = ScreenPanel(name, canvas.transform);
				Button("Back", panel.transform, () => screens.OpenPanel("MainMenu"));
			}
			mainMenu.storePanel = canvas.transform.Find("Store").gameObject;
			mainMenu.achievementsPanel = canvas.transform.Find("Achievements").gameObject;
			CarMenu(canvas.transform.Find("CarMenu"), mainMenu);
			Store(canvas.transform.Find("Store"), MenuObject());
			// Each panel opens with Back selected (its first button); the arrows lead on through the
			// car menu's slots, page buttons, price and Use. The store's tiles, Back and Restore
			// lead to each other by the store's own code.
			Transform carMenu = canvas.transform.Find("CarMenu");
			carMenu.gameObject.AddComponent<ChainActive>().parts = new[] { "Back", "Unlocks/Grid", "Unlocks/Left", "Unlocks/Right", "Unlocks/Price", "Use" }.Select(carMenu.Find).ToArray();

			// The menu's own event system starts with Play selected, for keys and controllers.
			GameObject eventSystem = Obj("MenuEventSystem");
			eventSystem.AddComponent<EventSystem>().firstSelectedGameObject = play.gameObject;
			eventSystem.AddComponent<StandaloneInputModule>();
		}

		/// <summary>
		/// The cars and power-ups for coins, four a page: a slot selects its item, the price button
		/// buys it. The main menu lists them and Use applies the choice (MainMenu.UseCarMenuItem).
		/// </summary>
		static void CarMenu(Transform panel, MainMenu mainMenu)
		{
			UnlockPanel unlocks = Panel("Unlocks", panel).AddComponent<UnlockPanel>();
			unlocks.grid = Panel("Grid", unlocks.transform).GetComponent<RectTransform>();
			UnlockPanelItem slot = Button("Item", unlocks.grid, null).gameObject.AddComponent<UnlockPanelItem>();
			slot.panel = unlocks;
			ClickCall select = slot.gameObject.AddComponent<ClickCall>();
			select.target = slot;
			select.method = "MakeActive";
			unlocks.firstItem = slot;
			unlocks.pricePanel = Panel("Price", unlocks.transform).AddComponent<PricePanel>();
			unlocks.pricePanel.button = Button("Unlock", unlocks.pricePanel.transform, null);
			unlocks.pricePanel.priceLabel = unlocks.pricePanel.button.GetComponentInChildren<Text>();
			unlocks.buttonLeft = Button("Left", unlocks.transform, null);
			unlocks.buttonRight = Button("Right", unlocks.transform, null);
			unlocks.multiPageIndicator = Panel("Pages", unlocks.transform).AddComponent<MultiPageIndicator>();
			unlocks.multiPageIndicator.selectedPrefab = EngineHost.Prefab("PageSelected", go => go.AddComponent<Image>());
			unlocks.multiPageIndicator.unselectedPrefab = EngineHost.Prefab("Page", go => go.AddComponent<Image>());
			mainMenu.carMenu = unlocks;
			Button("Use", panel, mainMenu.UseCarMenuItem);
		}

		/// <summary>
		/// The 3D menu's root (anchor "MainMenuObject") and its camera. Its store holds the items of
		/// the coin store, the doubler first; each tile follows its item's PositionMarker.
		/// </summary>
		static Camera MenuObject()
		{
			Camera camera = Obj("MenuCamera").AddComponent<Camera>();
			MainMenuObject menuObject = Obj("MainMenuObject").AddComponent<MainMenuObject>();
			menuObject.store = Obj("Store", menuObject.transform, new Vector3(0.0f, 0.0f, 10.0f));
			string[] ids = { "doubler", "coins.small", "coins.large", "dynamite.pack" };
			int[] coins = { 0, 5000, 25000, 0 };
			for (int i = 0; i < ids.Length; ++i)
			{
				StoreItem item = Obj(ids[i], menuObject.store.transform, new Vector3(i * 2.0f - 3.0f, 0.0f, 0.0f)).AddComponent<StoreItem>();
				item.itemId = ids[i];
				Obj("PositionMarker", item.transform);
				if (coins[i] > 0)
				{
					item.gameObject.AddComponent<CoinPack>().coins = coins[i];
				}
			}
			menuObject.store.transform.Find("doubler").gameObject.AddComponent<Entitlement>().keyName = "doubler";
			return camera;
		}

		/// <summary>
		/// The in-app store: the catalogue's listings once purchasing is available, with Restore;
		/// below them the coin store's tiles.
		/// </summary>
		static void Store(Transform panel, Camera camera)
		{
			ShopMenuScreen screen = Panel("ShopMenu", panel).AddComponent<ShopMenuScreen>();
			screen.statusText = Label("Status", screen.transform);
			screen.storePanel = Panel("StorePanel", screen.transform).AddComponent<StorePanel>();
			StorePanel store = screen.storePanel;
			store.statusText = Label("Status", store.transform);
			StorePanelItem item = Panel("Item", store.transform).AddComponent<StorePanelItem>();
			item.nameText = Label("Name", item.transform);
			item.priceText = Label("Price", item.transform);
			item.icon = Image("Icon", item.transform);
			item.coinIconParent = Image("CoinIcon", item.transform).gameObject;
			item.buyButton = Button("Buy", item.transform, null);
			store.storeItem = item;
			Button restore = Button("Restore", store.transform, store.RestorePurchases);

			ShopElementsManager coins = Panel("CoinStore", panel).AddComponent<ShopElementsManager>();
			ShopElement tile = Button("Tile", coins.transform, null).gameObject.AddComponent<ShopElement>();
			tile.gameObject.AddComponent<DataView>();
			tile.GetComponent<AlignWithWorldTransform>().worldCamera = camera;
			tile.Price = Label("Price", tile.transform);
			tile.Coins = Label("Coins", tile.transform);
			tile.CoinLabel = Panel("CoinLabel", tile.transform).GetComponent<RectTransform>();
			ClickCall call = tile.gameObject.AddComponent<ClickCall>();
			call.target = coins;
			call.method = "OnStoreItemPressed";
			call.argument = tile;
			coins.shopButton = tile;
			coins.Back = panel.Find("Back").GetComponent<Button>();
			coins.Restore = restore;
		}

		/// <summary>
		/// "Reset progress": wipes the player data, then goes on to the menu.
		/// </summary>
		static void BuildGameReset(GameAssets assets)
		{
			DataLoader(assets);
			Obj("GameResetScene").AddComponent<GameResetScene>();
		}

		/// <summary>
		/// The game's data and the persistent pools; in a scene started directly too (a second loader
		/// finds them made).
		/// </summary>
		static void DataLoader(GameAssets assets)
		{
			GameDataLoader loader = Obj("GameDataLoader").AddComponent<GameDataLoader>();
			Set(loader, "m_GameData", assets.gameData);
			Set(loader, "m_SpawnPools", true);
		}

		// ------------------------------------------------------------ benchmark

		/// <summary>
		/// The static scene of world tiles: 20 straights, and 5 straights, a 15 degree bend, 5 straights.
		/// </summary>
		static void BuildWorldTiles()
		{
			Obj("Straight").AddComponent<RoadSystem.WorldTile>().tileInfo.roadPartInfo.AddRange(
				Enumerable.Range(0, 20).Select(i => new RoadSystem.RoadPartInfo()));
			Obj("Bend").AddComponent<RoadSystem.WorldTile>().tileInfo.roadPartInfo.AddRange(
				Enumerable.Range(0, 11).Select(i => i == 5 ? new RoadSystem.RoadPartInfo { curved = true, curveDegree = 15.0f, length = 74.0f }
					: new RoadSystem.RoadPartInfo()));
		}

		/// <summary>
		/// A camera that drives the road, the Autobahn laying it from the world tiles, the benchmark's
		/// controls: ten times the time, half the LOD bias, no traffic; the frame-rate meter.
		/// </summary>
		static void BuildBenchmark(GameAssets assets)
		{
			DataLoader(assets);
			SceneLoader tiles = Obj("WorldTileLoader").AddComponent<SceneLoader>();
			tiles.scenePath = "Assets/Scenes/" + WorldTiles + ".unity";
			tiles.isStaticScene = true;

			Autobahn autobahn = Road(assets.prefabs);
			autobahn.worldTileLoader = tiles;

			AutobahnCamera camera = Obj("AutobahnCamera").AddComponent<AutobahnCamera>();
			Set(camera, "m_Autobahn", autobahn);
			camera.cameraTransform = Obj("Camera", null, new Vector3(0.0f, 5.0f, 0.0f)).transform;
			camera.cameraTransform.gameObject.AddComponent<Camera>();
			autobahn.autobahnCamera = camera;
			autobahn.cameraObj = camera.cameraTransform.gameObject;

			BenchmarkControl control = Obj("BenchmarkControl").AddComponent<BenchmarkControl>();
			control.autobahnCamera = camera;
			control.timeScale = 10.0f;
			control.lodBias = 0.5f;
			control.spawnTraffic = false;

			GameObject fps = Obj("FPS");
			fps.AddComponent<GUIText>();
			fps.AddComponent<FPS>();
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
			WaterController water = Obj("WaterController").AddComponent<WaterController>();
			water.waterExplosionHeavy = prefabs.waterSplashHeavy;
			water.waterExplosionLight = prefabs.waterSplashLight;
			// The game scene's code asks the menu controller too (car prefabs for the test-drive
			// offer, the HUD tooltip, the game-over Me button).
			Obj("MainMenu").AddComponent<MainMenu>();

			TerrainPart terrain = Terrain();

			Autobahn autobahn = Road(prefabs);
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
		/// <summary>
		/// The Autobahn with the road-part, coin, cone and label prefabs it lays.
		/// </summary>
		public static Autobahn Road(Prefabs prefabs)
		{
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
			return autobahn;
		}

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
			// The ice truck's music switch: the HUD shows it only for the ice truck.
			SoundBtnPlayer iceMusic = hud.SoundIceButton.AddComponent<SoundBtnPlayer>();
			iceMusic.mImage = hud.SoundIceButton.GetComponent<Image>();
			hud.SoundIceButton.GetComponent<Button>().onClick.AddListener(iceMusic.Clicked);
			hud.SoundIceButton.SetActive(false);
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
			canvas.meButton = me.GetComponent<Image>();

			canvas.kamcordPanel = Panel("KamcordPanel", t).GetComponent<RectTransform>();
			canvas.kamcordImage = Image("KamcordImage", canvas.kamcordPanel);
			canvas.spacingPanel = Panel("Spacing", t).GetComponent<RectTransform>();
			canvas.stampSound = Child<AudioSource>("StampSound", t);
			canvas.coinSound = Child<AudioSource>("CoinSound", t);
			canvas.TVOfferTryCar = Panel("TVOfferTryCar", t);
			// Up from Play leads to the test-drive offer's buttons while the offer shows; once the
			// offer closes, Play is selected again.
			TryCarOffer(canvas.TVOfferTryCar);
			canvas.gameObject.AddComponent<ChainActive>().parts = new[] { canvas.TVOfferTryCar.transform, play.transform, back.transform };
			canvas.TVOfferTryCar.SetActive(false);

			menu.canvas = canvas;
			menu.firstSelectedButton = play.gameObject;
		}

		/// <summary>
		/// The pre-game offer to test-drive a car for a video (GameOverMenu opens it on Play). Its
		/// back button is the back key too.
		/// </summary>
		static void TryCarOffer(GameObject panel)
		{
			TVPanelDriveCar offer = panel.AddComponent<TVPanelDriveCar>();
			offer.blackOutPanel = Image("BlackOut", panel.transform).gameObject;
			offer.blackOutPanel.SetActive(false);
			offer.PromoTextPanel = Panel("Promo", panel.transform).GetComponent<RectTransform>();
			offer.PromoText1 = Child<TMPro.TextMeshProUGUI>("PromoText1", offer.PromoTextPanel);
			offer.PromoText2 = Child<TMPro.TextMeshProUGUI>("PromoText2", offer.PromoTextPanel);
			offer.PromoText = Label("PromoText", offer.PromoTextPanel);
			Button tv = Button("TV", panel.transform, offer.TVPressed);
			offer.TV = tv.GetComponent<RectTransform>();
			offer.BackButtonText = Button("Back", panel.transform, offer.BackPressed).GetComponentInChildren<Text>();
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
			// Each button closes the panel beside its handler.
			Chain(Button("Watch", panel.transform, () => { screens.CloseCurrent(); tv.OnPlayButton(); }),
				Button("NoThanks", panel.transform, () => { screens.CloseCurrent(); tv.OnExitButton(); }));
			// The panel variants of the pause and game-over screens, which PauseMenu and
			// GameOverMenu open by name when they have no canvas.
			PausePanel(screens.transform);
			GameOverPanel(screens.transform);

			Obj("RewardedVideoController").AddComponent<RewardedVideoController>().rewardedVideoPanel = tv;
		}

		static void PausePanel(Transform screens)
		{
			GameObject panel = ScreenPanel("PauseMenu", screens);
			PauseScreen screen = panel.AddComponent<PauseScreen>();
			screen.damageCausedText = Label("DamageCaused", panel.transform);
			screen.mostDamageCausedText = Label("MostDamageCaused", panel.transform);
			screen.crashesCausedText = Label("Crashes", panel.transform);
			screen.crashesBar = Image("CrashesBar", panel.transform);
			Chain(Button("Play", panel.transform, screen.PlayBtnClick), Button("Restart", panel.transform, screen.RestartBtnClick),
				Button("Home", panel.transform, screen.HomeBtnClick));
		}

		static void GameOverPanel(Transform screens)
		{
			GameObject panel = ScreenPanel("GameOver", screens);
			GameOverScreen screen = panel.AddComponent<GameOverScreen>();
			screen.damageCausedText = Label("DamageCaused", panel.transform);
			screen.mostDamageCausedText = Label("MostDamageCaused", panel.transform);
			screen.crashesCausedText = Label("Crashes", panel.transform);
			screen.crashesBar = Image("CrashesBar", panel.transform);
			Chain(Button("Play", panel.transform, screen.PlayBtnClick), Button("Home", panel.transform, screen.HomeBtnClick));
		}
	}
}
