/*
 * Runs the game-over screen. On enable it copies the scene's queued achievements and shows them
 * one at a time in an achievement panel, then reveals the content panel once the queue is used up.
 * The private shown, hidden and sound handlers have no callers in this class and run from outside
 * it, such as animation clips. Tap and the input checks in Update either fast-forward the current
 * achievement animation or start its hide clip. The coin label is rewritten every frame from a
 * running total that grows as achievement coin sounds play.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameOverCanvas : MonoBehaviour
{
    public delegate void AnimationEvent();

    public delegate void AnimationEventBool(bool hasElementsInQueue);

    public GameObject blackOutFinal;
    public GameObject panelBottom;
    public GameObject tapToContinue;
    public AchievementPanel achievementPanel;
    public CanvasGroup contentPanel;
    public GameInfoPanel gameInfoPanel;
    public RectTransform kamcordPanel;
    public Image kamcordImage;
    public RectTransform spacingPanel;
    public AudioSource stampSound;
    public AudioSource coinSound;
    public Image meButton;
    public Sprite meDefaultSprite;
    public Sprite meKamcordSprite;
    public Text CoinsEarned;

    /// <summary>
    /// Copy of the scene's queue. mNextAchievement counts the entries already shown, so the one on
    /// screen is at mNextAchievement - 1.
    /// </summary>
    private List<string> mQueuedAchievements = new List<string>();
    private long coins;

    private int mNextAchievement;

    /// <summary>
    /// True while a show or hide clip runs. While it is set, Tap speeds the clip up instead of
    /// starting a hide.
    /// </summary>
    private bool mAchievementAnimationInProgress;

    /// <summary>
    /// Set from the moment an achievement panel is activated until its hidden handler runs. Back
    /// and tap input act on the achievement while it is set.
    /// </summary>
    private bool mAchievementShowing;

    private Texture2D mKamcordTexture;

    public GameObject TVOfferTryCar;

    public event AnimationEventBool OnShown;

    public event AnimationEvent OnHidden;

    public event AnimationEvent OnBackBtnClick;

    public event AnimationEvent OnPlayBtnClick;

    public event AnimationEvent OnMeBtnClick;

    public event AnimationEvent OnKamcordPlayBtnClick;

    private void Awake()
    {
        tapToContinue.GetComponent<LocalizedText>().addTVSuffix = true;
        achievementPanel.gameObject.SetActive(false);
        tapToContinue.SetActive(false);
        contentPanel.gameObject.SetActive(false);
        bool isKamcordEnabled = false;
        meButton.sprite = meDefaultSprite;
        kamcordPanel.gameObject.SetActive(false);
        spacingPanel.gameObject.SetActive(!isKamcordEnabled);
        if (isKamcordEnabled)
        {
            meButton.sprite = meKamcordSprite;
        }

        // When not muted, these sources ignore the listener's volume and pause, so they still play
        // at their own volume if the AudioListener is paused.
        foreach (AudioSource audioSource in GetComponentsInChildren<AudioSource>())
        {
            if (!GameSettings.Muted)
            {
                audioSource.ignoreListenerVolume = true;
                audioSource.ignoreListenerPause = true;
            }
            audioSource.playOnAwake = false;
        }
    }

    private void MoveNextInQueue()
    {
        if (mNextAchievement >= mQueuedAchievements.Count)
        {
            // MoveNextInQueue can be reached both from Tap and from the hidden handler after the
            // last achievement, and this check keeps the reveal from running twice.
            if (!contentPanel.gameObject.activeSelf)
            {
                panelBottom.GetComponent<Animator>().enabled = true;
                // Switching panelBottom off and on again restarts its Animator from the default
                // state.
                panelBottom.SetActive(false);
                panelBottom.SetActive(true);
                contentPanel.gameObject.SetActive(true);
                if (kamcordPanel.gameObject.activeSelf)
                {
                    GetComponent<Animator>().Play("PanelReduce");
                }

                EventSystem.current.SetSelectedGameObject(GameOverMenu.Active.firstSelectedButton);
            }
        }
        else
        {
            // The next queued achievement's panel shows; its animation reports when it is shown.
            mNextAchievement++;
            mAchievementShowing = true;
            mAchievementAnimationInProgress = true;
            achievementPanel.gameObject.SetActive(true);
        }
    }

    private void OnEnable()
    {
        mQueuedAchievements.Clear();
        // OnEnable rebuilds the queue and restarts from the first entry each time the canvas is
        // enabled.
        mQueuedAchievements.AddRange(GameSceneManager.Active.QueuedAchievements);
        mNextAchievement = 0;
        MoveNextInQueue();
        // Both values are cast to long before adding, so the sum cannot overflow int.
        coins = (long)PlayerCar.active.coinsCollected + (long)PlayerCar.active.coinsEarnedInGame;
        UpdateKamcordTexture();
    }

    private void OnShownAnimationCompleted()
    {
        if (OnShown != null)
        {
            // Reports whether any achievements were queued at all, not whether some remain.
            OnShown(mQueuedAchievements.Count != 0);
        }
    }

    private void Disable()
    {
        // With no subscriber, the canvas hides itself.
        if (OnHidden != null)
        {
            OnHidden();
        }
        else
        {
            base.gameObject.SetActive(false);
        }
    }

    private void PlayStampSound()
    {
        stampSound.Play();
    }

    private void PlayCoinSound()
    {
        // Ordinary achievements add the number shown on the panel's coin label, and int.Parse
        // throws if that text is not an integer. "_Reward" entries add coins only for a Coins-type
        // TV reward, scaled by CoinsFact; for example, a reward of 50 with CoinsFact 2 adds 100.
        if (mQueuedAchievements[mNextAchievement - 1] != "_Reward")
        {
            coinSound.Play();
            coins += int.Parse(achievementPanel.coinsLabel.text);
        }
        else if (TVPanel.type == RewardConstants.RewardType.Coins)
        {
            coinSound.Play();
            coins += (int)TVPanel.reward * PlayerCar.active.CoinsFact;
        }
    }

    private void OnAchievementPanelShown()
    {
        mAchievementAnimationInProgress = false;
        tapToContinue.SetActive(true);
        achievementPanel.GetComponent<Animator>().speed = 1f;
    }

    private IEnumerator OnAchievementPanelHidden()
    {
        mAchievementAnimationInProgress = false;
        mAchievementShowing = false;
        achievementPanel.GetComponent<Animator>().speed = 1f;
        achievementPanel.gameObject.SetActive(false);
        // Waiting one frame lets the deactivation take effect before MoveNextInQueue may
        // reactivate the panel for the next achievement.
        yield return null;
        MoveNextInQueue();
    }

    private void Update()
    {
        // Escape, a controller Action2 release, or a Pause press not yet handled counts as back.
        // While an achievement shows, back acts as a tap.
        if (Input.GetKeyUp(KeyCode.Escape) || InputManager.ActiveControllerDevice.Action2.WasReleased || (InputManager.ActiveDevice.GetControl(InputControlType.Pause).WasPressed && !GameScene.BackKeyHandled))
        {
            GameScene.BackKeyHandled = true;
            if (mAchievementShowing)
            {
                Tap();
            }
            else if (OnBackBtnClick != null)
            {
                OnBackBtnClick();
            }
        }

        CoinsEarned.text = coins.ToString();

        if (InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasReleased ||
            InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasReleased ||
            Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow) ||
            Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            // Only on TV platforms do these buttons and arrow keys act as a tap, and only while an
            // achievement shows. The tap runs one frame later.
            if (GamePlatform.IsTV && (mAchievementShowing))
            {
                StartCoroutine(WaitAndTap());
            }
        }
    }

    private IEnumerator WaitAndTap()
    {
        yield return null;
        Tap();
    }

    public void Close()
    {
        GetComponent<Animator>().Play("PanelHide");
    }

    public void Tap()
    {
        tapToContinue.SetActive(false);
        if (mAchievementShowing)
        {
            if (mAchievementAnimationInProgress)
            {
                // Speed 100 pushes the running clip to its end. The shown and hidden handlers
                // reset the speed to 1.
                achievementPanel.GetComponent<Animator>().speed = 100f;
            }
            else
            {
                achievementPanel.GetComponent<Animator>().speed = 1f;
                achievementPanel.GetComponent<Animator>().Play("AchievementHide");
                mAchievementAnimationInProgress = true;
                // After the last achievement, the content panel is revealed as soon as the hide
                // starts instead of after it ends.
                if (mNextAchievement == mQueuedAchievements.Count)
                {
                    MoveNextInQueue();
                }
            }
        }
    }

    public void BackBtnClick()
    {
        if (OnBackBtnClick != null)
        {
            OnBackBtnClick();
        }
    }

    public void MeBtnClick()
    {
        if (OnMeBtnClick != null)
        {
            OnMeBtnClick();
        }
    }

    public void PlayBtnClick()
    {
        if (OnPlayBtnClick != null)
        {
            OnPlayBtnClick();
        }
    }

    public void KamcordPlayBtnBlick()
    {
        if (OnKamcordPlayBtnClick != null)
        {
            OnKamcordPlayBtnClick();
        }
    }

    public bool AchievementsQueued
    {
        get
        {
            return mQueuedAchievements.Count > 0;
        }
    }

    public void SetKamcordTexture(Texture2D texture)
    {
        if (texture == null)
        {
            // A null texture leaves the previous one in place.
            return;
        }
        mKamcordTexture = texture;
        // While inactive, the texture is only stored; OnEnable applies it later.
        if (gameObject.activeInHierarchy)
        {
            UpdateKamcordTexture();
        }
    }

    private void UpdateKamcordTexture()
    {
        Texture2D texture = mKamcordTexture;
        // Skips the work when the current sprite already uses this texture.
        if (texture != null && !(kamcordImage.sprite != null && kamcordImage.sprite.texture == texture))
        {
            int height = texture.height;
            // Height of a 16:9 crop of the full width, for example 720 for a width of 1280. A
            // taller texture is cropped; a shorter one keeps its full height. A zero-width texture
            // gives 0 and is skipped.
            int cropHeight = Mathf.RoundToInt(texture.width / 16f * 9f);
            if (cropHeight != 0)
            {
                if (cropHeight > height)
                {
                    cropHeight = height;
                }
                kamcordPanel.gameObject.SetActive(true);
                // Centres the crop vertically with integer division; for example, a height of 800
                // with a 720 crop starts at y = 40.
                Sprite sprite = Sprite.Create(texture, new Rect(0f, (height - cropHeight) / 2, texture.width, cropHeight), new Vector2(0.5f, 0.5f));
                kamcordImage.sprite = sprite;
                kamcordImage.color = Color.white;
                // The negative y scale flips the image vertically.
                kamcordImage.rectTransform.localScale = new Vector3(1f, -1f, 1f);
            }
        }
    }
}
