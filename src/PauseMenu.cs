/*
 * Opens the pause UI each time GameSceneManager's Pause.OnEnable stream emits. When a PauseCanvas
 * is assigned, Awake wires its events, Show activates it and blocks HUD input, and the button
 * handlers set exitOnClose and exitToMenu before calling Hide. After the fade-out, HideComplete
 * runs DoClose, which resumes play or starts a transition to the menu or a relaunched game.
 * Without a canvas, Show opens a PauseScreen panel through ScreenManager and wires that screen's
 * buttons instead. The canvas subscriptions in Awake must exist before Show first activates the
 * canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Lean;
using UnityEngine.EventSystems;
using UniRx;
using Solvaro;

public class PauseMenu : MonoBehaviour {
	public PauseCanvas canvas = null;
	public GameObject FirstSelectedGO;

	public bool mVisible = false;
	private bool mHiding = false;
	private bool exitOnClose = false;
	private bool exitToMenu = false;

	public string screenName = "PauseMenu";

	//  Public Methods  ///////////////////////////////////////////////////////

	void Awake() {
		if(canvas != null) {
			// The canvas starts inactive; activating it in Show runs its OnEnable, which starts
			// the fade-in.
			canvas.gameObject.SetActive(false);
			canvas.OnShown += FadeInComplete;
			canvas.OnHidden += HideComplete;
			canvas.OnClosing += () => {
				// The mixer transition takes the same time as the fade-out, and it only runs when
				// play resumes, not when leaving the scene.
				if (!exitOnClose && canvas != null && GameSceneManager.Active.PlayingMixer != null) {
					GameSceneManager.Active.PlayingMixer.TransitionTo(canvas.fadeInDuration);
				}
			};
			canvas.OnBackBtnClick += () => {
				exitToMenu = true;
				exitOnClose = true;
				Hide();
			};
			canvas.OnRestartBtnClick += () => {
				exitToMenu = false;
				exitOnClose = true;
				Hide();
			};
			// exitToMenu is left unchanged here because DoClose only reads it when exitOnClose is
			// true.
			canvas.OnResumeBtnClick += () => {
				exitOnClose = false;
				Hide();
			};
		}
	}

	void Start() {
		GameSceneManager.Active.Pause.OnEnable.Subscribe(_ => {
			Show();
		}).AddTo(this);
	}

	void FadeInComplete() {
		GameScene.CacheInterstitial();
		EventSystem.current.SetSelectedGameObject(FirstSelectedGO);
	}
	/// <summary>
	/// This is reached through the canvas's OnHidden event, so the canvas no longer deactivates
	/// itself; it is deactivated here only when resuming, and left active while a transition runs.
	/// </summary>
	void HideComplete() {
		DoClose();
		mHiding = false;
		mVisible = false;

		PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = true;
		PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = true;

		if(!exitOnClose) {
			canvas.gameObject.SetActive(false);
		}
	}

	// Private Methods  //////////////////////////////////////////////////////

	void Show() {
		if(mVisible) {
			return;
		}
		if(canvas != null) {
			DoShow();
			PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = false;
			PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = false;
			canvas.gameObject.SetActive(true);
			mVisible = true;
			EventSystem.current.SetSelectedGameObject(FirstSelectedGO);
			AnalyticsProvider.CustomEvent("menu.pause");
			return;
		}

		var panel = ScreenManager.Active.OpenPanel(screenName);
		var screen = panel.AssertComponent<PauseScreen>();

		// The flag is captured by the handlers below, so only the Play button resumes the game
		// when the screen is disabled.
		bool resumeOnClose = false;
		screen.OnPlayBtnClick += () => {
			resumeOnClose = true;
			ScreenManager.Active.CloseCurrent();
		};
		screen.OnRestartBtnClick += () => {
			TransitionManager.StartTransition(transition => {
				var sceneStarted = SingletonDataObject<GameDataManager>.Active.LaunchGame();
				if(transition != null) {
					// Waits until the relaunched scene has rendered its first frame before letting
					// the transition continue.
					sceneStarted.AfterFirstFrame().Subscribe(_ => transition.Continue());
				}
			});
		};
		screen.OnHomeBtnClick += () => {
			TransitionManager.StartTransition(transition => {
				SingletonDataObject<GameDataManager>.Active.LaunchMenu();
				MenuSceneManager.initiallyOpen = "CarMenu";
				if(transition != null) {
					transition.Continue();
				}
			});
		};
		screen.OnDisabled += () => {
			if(resumeOnClose) {
				GameSceneManager.Active.ResumeGame();
			}
		};
	}

	void Hide() {
		if(!mVisible || mHiding) {
			return;
		}

		// When leaving without a blackout object, the fade-out is skipped and DoClose runs at
		// once; mHiding stays true, so later Hide calls return early.
		if (exitOnClose && canvas.blackOutFinal == null) {
			mHiding = true;
			DoClose ();
			return;
		}
		// The blackout is switched on before the fade-out, so it is already showing when DoClose
		// starts the transition.
		if (exitOnClose && canvas.blackOutFinal != null) {
			canvas.blackOutFinal.SetActive (true);
		}


		mHiding = true;
		canvas.Close();
	}

	void DoShow() {
	}

	void DoClose() {

		if(exitOnClose) {
			if(exitToMenu) {
				TransitionManager.StartTransition(transition => {
					SingletonDataObject<GameDataManager>.Active.LaunchMenu();
					if(transition != null) {
						transition.Continue();
					}
				});
			} else {
				TransitionManager.StartTransition(transition => {
					SingletonDataObject<GameDataManager>.Active.LaunchGame();
					if(transition != null) {
						transition.Continue();
					}
				});
			}
		} else {
			GameSceneManager.Active.ResumeGame();
		}
	}
}
