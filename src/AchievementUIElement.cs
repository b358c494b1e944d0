/*
 * Drives one entry in the achievement list. Setters fill in the title, description, coin reward,
 * progress and badge. OnSelect scrolls the list when the entry receives focus under key input.
 * Awake caches the LayoutElement and whether the screen is landscape, which enlarges fonts in
 * setTitleAndText, so Awake has to run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using TMPro;

public class AchievementUIElement :  MonoBehaviour {

	#region Fields
	public Text 		textLabel;
	public Text			coinsLabel;
	public Image		coinFill;
	public Text			progress;	
	public Image		Badge;
	public TextMeshProUGUI		title1;
	public TextMeshProUGUI		title2;
	public AchievementUI		achUI;
	private LayoutElement		mLayoutElement;
	public RectTransform		panelTop;
	public SelectionRememberer 	remembererBottom;
	public SelectionRememberer 	remembererTop;
	public SelectionRememberer 	remembererTop2;
	private bool				widescreen=false;
	#endregion

	public void Awake() {
		mLayoutElement = GetComponent<LayoutElement>();
		widescreen = Screen.width > Screen.height;
	}

	public void setTitleAndText(string title,string text)	{
		if(widescreen)
		{
			textLabel.fontSize=35;
			title1.fontSize=40f;
			title2.fontSize=40f;
		}
		textLabel.text=text;
		title1.SetText(title, 0);
		title2.SetText(title, 0);
	}

	/// <summary>
	/// Example: a percent of 40 shows 0.4 and "40 %". At 100 or more, the bar is capped at 0.99
	/// with "99 %". At 0, the bar is drawn full with no text.
	/// </summary>
	public void setCoins(int coins,long percent) {
		if (coinsLabel != null)
			coinsLabel.text = string.Empty + coins;
		if (coinFill != null)
		{
			coinFill.fillAmount=percent/100.0f;
			progress.text=string.Empty+ percent+" %";
			if (percent >= 100)
			{
				coinFill.fillAmount=0.99f;
				progress.text="99 %";
			}
			if (percent == 0) 
			{
				coinFill.fillAmount=1f;
				progress.text=string.Empty;
			}
			
		}
	}

	/// <summary>
	/// The minimum height is a tenth of the screen height, for example 108 on a screen 1080 pixels
	/// tall.
	/// </summary>
	public void setHeight()	{
		if (mLayoutElement != null)
			mLayoutElement.minHeight = Screen.height / 10f;
	}
		
	public void setBadge(Sprite badge) {
		Badge.sprite = badge;
	}

	#region Button Events
	public void OnSelect() {
		if(GamePlatform.HasKeyInput)
		{
			RectTransform panelTransform = GetComponent<RectTransform>();

			Button but=this.gameObject.GetComponent<Button>();		
			Vector3 lastSelectorPos = new Vector3(panelTransform.position.x, panelTransform.position.y + panelTransform.sizeDelta.y, panelTransform.position.z); 
			// If focus came from the neighbour above, the bar value drops by 1/numElements. If it
			// came from below, the value rises by the same amount. With 20 elements, that amount
			// is 0.05.
			if (but!=null&&remembererTop.lastSelected!=null)
			{
				Navigation nav=but.navigation;
				if (nav.selectOnUp.gameObject==remembererTop.lastSelected.gameObject)
				{
					achUI.scrollBar.value -= ((1.0f/(achUI.numElements*1.0f))*1f);
				}	
			}
			if (but!=null&&remembererTop.lastSelected!=null)
			{
				Navigation nav=but.navigation;
				if (nav.selectOnDown.gameObject==remembererTop.lastSelected.gameObject)
				{
					achUI.scrollBar.value += ((1.0f/(achUI.numElements*1.0f))*1f);
				}
			}	
			Vector2 screenPos=RectTransformUtility.WorldToScreenPoint (achUI.UICam,panelTransform.position);
			// The value rises in steps of 1/(numElements*20) until the entry drops below
			// mid-screen or the value reaches 0.999. The loop after it steps back until the entry
			// is above mid-screen or the value reaches 0.001.
			if (screenPos.y >= Screen.height/2) 
			{
				while(achUI.scrollBar.value < 0.999f)
				{
					achUI.scrollBar.value += ((1.0f/(achUI.numElements*20)));
					screenPos = RectTransformUtility.WorldToScreenPoint (achUI.UICam,panelTransform.position);
					if (screenPos.y < Screen.height/2)
						break;
				}
			}
			while(screenPos.y <= Screen.height/2)
			{
				if (achUI.scrollBar.value <= 0.001f)
					break;
				achUI.scrollBar.value -= ((1.0f/(achUI.numElements*20)));
				screenPos = RectTransformUtility.WorldToScreenPoint (achUI.UICam,panelTransform.position);
			}
			// The Button is stored in all three rememberers before any of them is notified, so
			// they all see the same selection.
			remembererBottom.lastSelected=but;
			remembererTop.lastSelected=but;
			remembererTop2.lastSelected=but;
			remembererTop.OnSelect();
			remembererBottom.OnSelect();
			remembererTop2.OnSelect();
		}
	}
	#endregion
}
