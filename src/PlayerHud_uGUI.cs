/*
 * Drives the in-game HUD from reactive state. Once the scene's player car observable yields a
 * non-null car, Start subscribes each label and button to that car's reactive properties and to
 * the player's dynamite total. Each subscription is tied to this component's lifetime by AddTo,
 * and each first checks that its UI references are assigned. The canvas group starts hidden and
 * not interactive, and is shown by the scored-position subscription once the game has started. The
 * click handlers forward input to the active player car by pausing the game, sending it messages,
 * or clearing its action flag.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using VacuumShaders.CurvedWorld;

public class PlayerHUD_uGUI : MonoBehaviour 
{
	private static PlayerHUD_uGUI msInstance = null;
	public static PlayerHUD_uGUI Instance { get { return msInstance; } }

	public GameObject playerHUDInGame;
	public Text multiplicatorLabel;
	public Image multiplicatorThing;
	public string damageFormatString = "{0:#,0}";
	public string multiplicatorFormatString = "{0:0.00}";
	public Text coinsLabel;
	public Text dynamiteLabel;
	public Text scoreLabel;
	public GameObject actionButton;
	public GameObject dynamiteButton;
	public GameObject SoundIceButton;
	public GameObject pauseButton;
	public CanvasGroup playerHUDCanvasGroup;

	void Awake()
	{
		msInstance = this;
	}

	void OnDestroy()
	{
		// A newer instance that has already run Awake is left registered when an older one is
		// destroyed.
		if (msInstance == this)
		{
			msInstance = null;
		}
	}

	void Start()
	{
		// Every non-null car emitted adds its own full set of subscriptions, and all of them are
		// disposed only when this component is destroyed.
		GameSceneManager.Active.playerCar.Where(playerCar => (playerCar != null)).Subscribe(playerCar =>
			{
				playerCar.damageCaused.Where(_ => scoreLabel != null).Subscribe(_=>
					{
						scoreLabel.text = string.Format(damageFormatString, playerCar.damageCaused.Value);
					})
					.AddTo(this);

				playerCar.car.ScoredBahnPos.Where(_ => multiplicatorLabel != null).Subscribe(_=>
					{
						float mult = playerCar.DamageMultiplicator;
						if(multiplicatorThing != null)
						{
							// With a fill image the label shows the multiplier rounded down to
							// tenths, so 1.37 is shown as 1.30.
							mult = Mathf.Floor(mult/0.1f)*0.1f;
						}
						multiplicatorLabel.text = string.Format(multiplicatorFormatString, mult);
						if(multiplicatorThing != null)
						{
							float spacing = 0.1f;
							int sections = 10;
							// The fill shows progress within the current tenth in steps of 0.1.
							// For a multiplier of 1.25, Repeat gives about 0.05, dividing by 0.1
							// gives about 0.5, and flooring to tenths gives a fill of about 0.5.
							float mod = Mathf.Repeat(playerCar.DamageMultiplicator, spacing)/spacing;
							mod = Mathf.Floor(mod*sections)/sections;
							multiplicatorThing.fillAmount = mod;
						}
					})
					.AddTo(this);

				PlayerData.Instance.Dynamite.Total.Where(_ => dynamiteLabel != null && dynamiteButton != null).Subscribe(dynamite=>
					{
						dynamiteLabel.text = dynamite.ToString();
						// The dynamite button's activeSelf is later read by the action-button
						// rule, so the two buttons are not shown together.
						dynamiteButton.SetActive(dynamite > 0);
					})
					.AddTo(this);

				playerCar.coinsCollectedRProp.Where(_ => coinsLabel != null).Subscribe(coins =>
					{
						coinsLabel.text = coins.ToString();
					})
					.AddTo(this);

				playerCar.car.HasCrashedRP.Where(_ => actionButton != null && dynamiteButton != null)
					.Subscribe(_ => 
					{
						actionButton.SetActive(false);
						// After a crash the action button hides, and dynamite stays reachable only
						// while the player owns some.
						dynamiteButton.SetActive(PlayerData.Instance.Dynamite.TotalValue > 0);
					})
					.AddTo(this);
				
				playerCar.hasAction.Where(_ => dynamiteButton != null && actionButton != null).Subscribe(hasAction =>
					{
						// The action button needs all of these: dynamite button hidden, car on a
						// road, an unused action, no crash, and a non-TV platform.
						actionButton.SetActive(!dynamiteButton.activeSelf && (playerCar.car.Autobahn != null) && hasAction == true && playerCar.car.HasCrashed == false && !GamePlatform.IsTV);						
					})
					.AddTo(this);

				playerCar.car.BahnPos.Where(_ => SoundIceButton != null).Subscribe(bahnPos=>
					{
						// Shown only during a started game, past position zero, unmuted,
						// uncrashed, on a car with an IceTruck component, and off TV platforms.
						SoundIceButton.SetActive(GameSceneManager.GameStarted && bahnPos > 0 && !GameSettings.Muted && playerCar.car.HasCrashed == false && playerCar.GetComponent<IceTruck>() != null && !GamePlatform.IsTV);
					})
					.AddTo(this);

				// Select plus DistinctUntilChanged lets the first value through, and after that
				// only switches between zero-or-below and positive.
				playerCar.car.ScoredBahnPos.Where(_ => playerHUDInGame != null && playerHUDCanvasGroup != null).Select(x => x > 0).DistinctUntilChanged().Subscribe(_=>
					{
						if(GameSceneManager.GameStarted)
						{
							playerHUDInGame.SetActive(true);
							playerHUDCanvasGroup.alpha = 1f;
							playerHUDCanvasGroup.interactable = true;
						}

						// A Pickup on the car swaps the action button for the dynamite button,
						// overriding the visibility the dynamite count set.
						bool hasPickup = playerCar.GetComponent<Pickup>() != null;
						if (dynamiteButton != null)
							dynamiteButton.SetActive(hasPickup);
						if (actionButton != null)
							actionButton.SetActive(playerCar.hasAction.Value && !GamePlatform.IsTV && !hasPickup);
					})
					.AddTo(this);
			})
			.AddTo(this);

		// This runs after the subscriptions are created, so the HUD begins hidden. The canvas
		// group and pause button are used here without a null check and must be assigned.
		playerHUDCanvasGroup.alpha = 0f;
		playerHUDCanvasGroup.interactable = false;
		pauseButton.SetActive(!GamePlatform.IsTV);
	}

	public void OnPauseButtonClicked()
	{
		PlayerCar currentPlayer = PlayerCar.active;
		if(currentPlayer != null && GameSceneManager.GameStarted)
		{
			GameSceneManager.Active.PauseGame();
		}
	}

	public void OnActionButtonClicked()
	{
		// PlayerCar.active must be non-null here. Clearing hasAction before broadcasting makes
		// each action fire once and hides the action button through its subscription.
		if(PlayerCar.active.hasAction.Value == false)
		{
			return;
		}

		PlayerCar.active.hasAction.Value = false;

		PlayerCar.active.BroadcastMessage("DoAction", SendMessageOptions.DontRequireReceiver);
	}

	public void OnDynamiteButtonClicked()
	{
		// DontRequireReceiver means nothing happens if no component on the car handles the chosen
		// message.
		if(PlayerCar.active.car.HasCrashed)
		{
			PlayerCar.active.SendMessage("ExplodeTNT", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			PlayerCar.active.SendMessage("Explode", SendMessageOptions.DontRequireReceiver);
		}
	}
}
