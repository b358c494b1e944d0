/*
 * A reward offer panel. A caller passes the reward type, amount and two callbacks to
 * SetRewardsAndActivate, which stores the callbacks on the instance and the reward in static
 * fields. Each time the panel is enabled, OnEnable orders the TV and promo rects, shows the coin
 * or dynamite sprite with the amount and fills localized promo text. TVPressed shows the blackout
 * panel and runs the play callback. Back, Escape or a controller back or pause release runs the
 * cancel callback, and the blackout panel is hidden again on disable or destroy.
 */
using UnityEngine;
using UnityEngine.UI;



	public class TVPanel : MonoBehaviour
	{
			public delegate void OnCancelled();
			private OnCancelled ResumeRegularExecution;
			
			public delegate void OnPlayPress();
			private OnPlayPress PlayPressed;
			
			public static TVPanel instance;
			public static ELong reward;
            public static RewardConstants.RewardType type;
			
			public Image Reward;
			public Sprite Coin;
            public Sprite Dynamite;
	
			public UnityEngine.GameObject blackOutPanel;

			public TMPro.TextMeshProUGUI PromoText1;
			public TMPro.TextMeshProUGUI PromoText2;
			public Text RewardText;
			public Text BackButtonText;
			public Text PromoText;
			
			public RectTransform TV;
			public RectTransform PromoTextPanel;
			
			void Awake()
			{
				instance = this;
			}
			
			/// <summary>
			/// Must run before TVPressed or BackPressed can invoke anything, since those call the
			/// stored delegates directly. The type and amount only reach the screen on the next
			/// OnEnable, so calling this while the panel is already enabled leaves the old text
			/// shown.
			/// </summary>
			public void SetRewardsAndActivate(RewardConstants.RewardType type, ELong amount, OnCancelled resumeRegularExecution, OnPlayPress playPressed)
			{
				this.ResumeRegularExecution = resumeRegularExecution;
				this.PlayPressed = playPressed;
				
				TVPanel.type = type;
				TVPanel.reward = amount;
			}
			
			void OnEnable()
			{
			
	        // SetAsFirstSibling moves the chosen rect first among its siblings, which decides
	        // whether the TV or the promo text comes first in layout and draw order.
	        if(!RewardConstants.tvFirst)
				PromoTextPanel.SetAsFirstSibling();

			else
				TV.SetAsFirstSibling();

				if (type == RewardConstants.RewardType.Dynamite)
				{
					this.Reward.sprite = this.Dynamite;

					RewardText.text = "" + reward;

					// For languages flagged critical, the two TextMeshPro labels are hidden and
					// the single UI Text shows the offer instead.
					if (LocalizationExtension.isCriticalLanguage(Application.systemLanguage))
					{
						PromoText1.enabled = false;
						PromoText2.enabled = false;
								
						PromoText.enabled = true;
						PromoText.text = LocalizationExtension.l("TVOffersText_TNT", "Offers");
					}
					else
					{
						PromoText1.text = LocalizationExtension.l("TVOffersText_TNT", "Offers");
						PromoText2.text = LocalizationExtension.l("TVOffersText_TNT", "Offers");
					}
				}
                else{
				this.Reward.sprite = this.Coin;

				RewardText.text = "" + reward;

				if (LocalizationExtension.isCriticalLanguage(Application.systemLanguage))
				{
					PromoText1.enabled = false;
					PromoText2.enabled = false;
							
					PromoText.enabled = true;
					PromoText.text = LocalizationExtension.l("TVOffersText_Coins", "Offers");
				}
				else
				{
                    PromoText1.text = LocalizationExtension.l("TVOffersText_Coins", "Offers");
                    PromoText2.text = LocalizationExtension.l("TVOffersText_Coins", "Offers");
				}
                }
				
				BackButtonText.text = LocalizationExtension.l("BackButton", "Offers");
				
			}
		
			public void TVPressed () 
			{	
				if (blackOutPanel != null) 
				{
					blackOutPanel.SetActive(true);
				}
				
				PlayPressed();
			}
			
			public void BackPressed ()
			{
				ResumeRegularExecution();
			}
	
			void OnDisable ()
			{
				if (blackOutPanel != null) 
				{
					blackOutPanel.SetActive(false);
				}
			}
			
			void OnDestroy ()
			{
				if (blackOutPanel != null) 
				{
					blackOutPanel.SetActive(false);
				}
			}

			void Update ()
			{
				// A release of Escape or Action2 always counts. Pause counts only while
				// GameScene.BackKeyHandled is false, because && binds tighter than ||.
				if (Input.GetKeyUp (KeyCode.Escape) || (InControl.InputManager.ActiveControllerDevice.Action2).WasReleased || (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Pause).WasReleased && !GameScene.BackKeyHandled))
				{
					GameScene.BackKeyHandled = true;
					BackPressed();
				}
			}
	}
