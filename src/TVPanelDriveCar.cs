/*
 * Offers a rewarded video that unlocks a test drive of a randomly picked car. OnEnable picks the
 * car when PlayerCar allows it, registers the static instance and fills localized texts. TVPressed
 * blacks out the screen and every camera and starts the video. Success, public and also bound to
 * the S key in the editor, waits a frame, stores the car as the test drive, saves, destroys the
 * panel and relaunches the menu unless the panel was opened from the game over screen. Back or a
 * back or pause release records the refusal and hides or destroys the panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Random = UnityEngine.Random;


	public class TVPanelDriveCar : MonoBehaviour
	{
		public static bool shownFromGameOverScreen = false;
		public static TVPanelDriveCar instance;
		/// <summary>
		/// True only while an instance exists and its own object is active; an inactive parent is
		/// not considered.
		/// </summary>
		public static bool Showing
		{
			get
			{
				return instance != null && instance.gameObject.activeSelf;
			}
		}
        
		public GameObject blackOutPanel;
		public TMPro.TextMeshProUGUI PromoText1;
		public TMPro.TextMeshProUGUI PromoText2;
		public Text BackButtonText;
		public Text PromoText;
		public RectTransform TV;
		public RectTransform PromoTextPanel;

		string toTest = string.Empty;
		
		void OnEnable()
		{
			if (PlayerCar.CanTestDriveCar())
			{
				// This local shadows the field. Only a non-null pick overwrites this.toTest, so
				// otherwise the earlier value stays.
				var toTest = PlayerCar.PickRandomTestDriveCar();

				if (toTest != null)
					this.toTest = toTest.modelName;
			}
			instance = this;

            if(!RewardConstants.tvFirst)
			    PromoTextPanel.SetAsFirstSibling();
            else if(TV != null)
                TV.SetAsFirstSibling();
            
            
			if (LocalizationExtension.isCriticalLanguage(Application.systemLanguage))
			{
				PromoText1.enabled = false;
				PromoText2.enabled = false;
						
				if (PromoText != null)
				{
					PromoText.enabled = true;
					PromoText.text = LocalizationExtension.l("TVOffersCarText", "Offers");
				}
			}
			else
			{
				PromoText1.text = LocalizationExtension.l("TVOffersCarText", "Offers");
                PromoText2.text = LocalizationExtension.l("TVOffersCarText", "Offers");
			}
			
			BackButtonText.text = LocalizationExtension.l("BackButton", "Offers");
		}

		public void TVPressed () 
		{	
			if (blackOutPanel != null) 
			{
				blackOutPanel.SetActive(true);
			}
			GameScene.TVBeforeStart = true;

			GameScene.ShowRewardedVideo(null);
			foreach (var cam in Camera.allCameras)//blackout panel not always working
			{
				cam.backgroundColor = Color.black;
				cam.clearFlags = CameraClearFlags.SolidColor;
				// A culling mask of 0 renders no layers, so each camera just clears to solid
				// black.
				cam.cullingMask = 0;
			}
			AnalyticsProvider.CustomEvent ("reward.shown", "location", "pregame", "type", "car");

		}
			
		public void BackPressed ()
		{
			RewardConstants.RewardVideoDenied();
			NegativeResult();
		}
		
		public void NegativeResult()
		{
			// From the game over screen the panel is destroyed. Otherwise it is only hidden, and
			// this branch needs blackOutPanel to be assigned.
			if (shownFromGameOverScreen)
			{
				Destroy(this.gameObject);
			}
			else
			{
				blackOutPanel.SetActive(false);
	            this.gameObject.SetActive(false);
			}
		}
		
		void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape) || (InControl.InputManager.ActiveControllerDevice.Action2).WasReleased || (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Pause).WasReleased && !GameScene.BackKeyHandled))
			{
				GameScene.BackKeyHandled = true;
				BackPressed();
			}
			
			
			// A developer's shortcut past the video, in the editor only.
			if (Application.isEditor && Input.GetKeyDown(KeyCode.S))
			{
				Success();
			}
			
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
			// The static is cleared only if it still points here, so a newer panel keeps its
			// registration.
			if (instance == this)
			{
				instance = null;
			}
			if (blackOutPanel != null) 
			{
				blackOutPanel.SetActive(false);
			}
		}

		public void Success()
		{
			StartCoroutine(DoProcess());
		}

		IEnumerator DoProcess () 
		{
			// Yields one frame, so the writes and Destroy run on the next frame rather than inside
			// the caller of Success.
			yield return null;
			
			PlayerData.Instance.TestDrive.Value = toTest;
			PlayerData.Instance.TestDriveAlert.Value = true;
			PlayerVault.Save(false);

			// Unity delays Destroy until the end of the frame, so the analytics, ad and menu lines
			// below still run.
			Destroy(this.gameObject);
			
			AnalyticsProvider.CustomEvent ("reward.completed", "location", "pregame", "type", "car");
			AdsManager.DenyNextAd ();
			if (!shownFromGameOverScreen)
			{
				Debug.Log("Restarting game scene");
				SingletonDataObject<GameDataManager>.Active.LaunchMenu();
			}


		}
	}
