/*
 * Holds inspector references for an achievement panel: titles, icon, coin amount and the sprites
 * it can show. It has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class AchievementPanel : MonoBehaviour {

	#region Inspector Fields

	public TextMeshProUGUI		titleLabel1;
	public TextMeshProUGUI		titleLabel2;

	public Image		iconImage;
	public Text			coinsLabel;
	public Image		coinAfterTextLabel;

    public Sprite defaultIcon;
    public Sprite dynamiteSprite;
    public Sprite treasureChestSprite;
    public Sprite coinSprite;

    #endregion
}
