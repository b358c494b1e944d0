/*
 * Shows a game-over screen once the scene manager reports that game over has been processed, then
 * closes it into either a new game or the menu. Start subscribes to OnGameOverProcessed, which
 * shows the canvas (or opens a panel named by screenName), plays audio and can fade in a blur.
 * Hide starts the canvas close, and the canvas OnHidden event calls HideComplete. HideComplete
 * then uses mStartGame, set by StartNewGame, to pick the next launch and restores HUD input.
 */
using System;
using System.Collections;
using System.IO;
using UniRx;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GameOverMenu : MonoBehaviour
{
    /// <summary>
    /// Cleared in OnDestroy only while it still points at this instance, so a newer registered
    /// instance is kept.
    /// </summary>
    public static GameOverMenu Active { get; private set; }
    // Duration to wait before allowing the device to sleep.
    public static readonly float kMinTimeBeforeAllowingSleep = 10.0f;

    public GameOverCanvas canvas;
    public string audioId;
    public Texture2D kamcordPlayButtonTexture;
    public GameObject firstSelectedButton;
    public bool dontAskForReview;

    public string screenName = "GameOver";
    // Currently we only blur at game over, but that could be extended in the future.
    public bool enableBlur;
    public float blurFadeDuration = 0.5F;

    private float fadeInTime = 0.5F;

    /// <summary>
    /// mVisible and mHiding together stop Hide from running twice or before the screen is shown.
    /// </summary>
    bool mVisible = false;

    public bool visible
    {
        get
        {
            return mVisible;
        }
    }

    bool mHiding = false;
    /// <summary>
    /// The Back button leaves this false, so DoClose returns to the menu.
    /// </summary>
    bool mStartGame = false;

    float status = 0.0F;
    float lastTime;

    void Awake()
    {
        Active = this;

        // FadeInComplete asks for a review only if this stays false and the canvas reports an
        // empty queue.
        dontAskForReview = false;
        if (canvas != null)
        {
            // Starts inactive; DoSetActive enables it one frame after ShowCanvas.
            canvas.gameObject.SetActive(false);

            canvas.OnShown += FadeInComplete;
            canvas.OnHidden += HideComplete;

            canvas.OnBackBtnClick += () =>
            {
                Hide();
            };

            canvas.OnPlayBtnClick += () =>
            {
                // When a pre-game reward is due and a car rewarded video is available, the offer
                // panel appears instead of a new game, and the offer is recorded as shown.
                bool offeringReward = RewardConstants.CheckForPreGameRewardOffer();
                if (offeringReward && GameScene.IsRewardedVideoAvailable("car"))
                {    
                    TVPanelDriveCar.shownFromGameOverScreen = true;
                    canvas.TVOfferTryCar.SetActive(true);
                    RewardConstants.PreGameRewardOfferShown();
                    AnalyticsProvider.CustomEvent("reward.offered", "location", "pregame", "type", "car");
                }
                else
                {
                    StartNewGame();
                }
            };

            bool isKamcordEnabled = false;
            canvas.OnMeBtnClick += () =>
            {
                if (isKamcordEnabled)
                {
                }
                else
                {
                    MainMenu.Instance.OnAchievementPressed();
                }
            };
        }
    }

    /// <summary>
    /// Passing false still hides the screen, but DoClose then launches the menu instead of a game.
    /// </summary>
    public void StartNewGame(bool start = true)
    {
        mStartGame = start;
        Hide();
    }

    void OnDestroy()
    {
        if (Active == this)
        {
            Active = null;
        }
    }

    public void VideoThumbnailReadyAtFilePath(string filepath)
    {
        if (File.Exists(filepath))
        {
            SetThumbnailTextureToFilepath(filepath);
        }
    }

    /// <summary>
    /// Waits until the load finishes, applies the texture only when there is no error, and disposes
    /// the loader either way.
    /// </summary>
    IEnumerator WaitForLoadToFinishAndThenSetThumbnail(WWW loader)
    {
        yield return loader;
        if (loader.error == null)
        {
            canvas.SetKamcordTexture(loader.texture);
        }
        loader.Dispose();
    }

    void SetThumbnailTextureToFilepath(string filepath)
    {
        WWW loader = new WWW("file://" + filepath);
        StartCoroutine(WaitForLoadToFinishAndThenSetThumbnail(loader));
    }

    void Start()
    {
        lastTime = Time.realtimeSinceStartup;

        // Wait for delegates to complete prior to loading the gameover screen.
        GameSceneManager.Active.OnGameOverProcessed.Subscribe(_ =>
            {
                // Without a canvas, only the named panel opens, so the HUD is not disabled and
                // Hide returns early because mVisible stays false.
                if (canvas != null)
                {
                    ShowCanvas();
                }
                else
                {
                    ScreenManager.Active.OpenPanel(screenName);
                }

                AudioExtensions.PlayAudio(audioId);

                if (enableBlur)
                {
                    var blur = GameCamera.mainCamera.GetComponent<BlurOptimized>();
                    if (blur != null)
                    {
                        // Captures the configured size and tweens from zero with alpha running 0
                        // to 1, ignoring time scale; for a target of 3, alpha 0.5 gives 1.5.
                        var targetSize = blur.blurSize;
                        blur.blurSize = 0F;
                        blur.enabled = true;

                        LeanTween.value(blur.gameObject, 0F, 1F, blurFadeDuration).setOnUpdate((float alpha) =>
                            {
                                blur.blurSize = targetSize * alpha;
                            }).setIgnoreTimeScale(true);
                    }
                }
            }).AddTo(this);
    }

    void FadeInComplete(bool hasElementsInQueue)
    {
        if (!hasElementsInQueue && !dontAskForReview)
        {
            GameScene.AskForReview();
        }
    }

    void HideComplete()
    {
        // Runs the launch first, then clears the flags and hands input back to the HUD.
        DoClose();

        // Re-enable both interactivity and blocking raycasts to the in-game HUD.
        mHiding = false;
        mVisible = false;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = true;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = true;
    }

    void DoClose()
    {
        GameCamera.mainCamera.backgroundColor = Color.black;
        GameCamera.mainCamera.clearFlags = CameraClearFlags.SolidColor;
        // A zero culling mask with a black solid clear hides the scene while the next one loads.
        GameCamera.mainCamera.cullingMask = 0;

        if (mStartGame == false)
        {
            // Only the menu path marks an interstitial and an ad as allowed.
            GameScene.MayShowInterstitial = true;
            MainMenu.AdQueued = true;

            SingletonDataObject<GameDataManager>.Active.LaunchMenu();
        }
        else
        {
            SingletonDataObject<GameDataManager>.Active.LaunchGame();
        }
    }

    void DoShow()
    { }

    IEnumerator DoSetActive()
    {
        // Yields one frame before activating the canvas.
        yield return null;

        canvas.gameObject.SetActive(true);
    }

    private void ShowCanvas()
    {
        if (mVisible)
        {
            return;
        }

        DoShow();

        StartCoroutine(DoSetActive());

        mVisible = true;

        // Disable gameplay access while inside the gameover screen.
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = false;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = false;

        AnalyticsProvider.CustomEvent("menu.gameover");
    }

    public void Hide()
    {
        if (mVisible == false || mHiding == true)
        {
            return;
        }

        // The blackout stays on while the canvas closes; mHiding blocks further Hide calls until
        // HideComplete.
        canvas.blackOutFinal.SetActive(true);
        mHiding = true;
        canvas.Close();
    }

    private bool hasAllowedSleep = false;

    private float visibleFor = 0;
    private bool fadingOut = false;
    private bool handledFadeIn = false;
}
