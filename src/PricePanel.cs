using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Price label with the unlock button of the item selected in an UnlockPanel.
/// </summary>
public class PricePanel : MonoBehaviour
{
    public Button button;
    public Text priceLabel;

    /// <summary>
    /// The button's click event.
    /// </summary>
    public UnityEvent onClick
    {
        get { return button.onClick; }
    }

    /// <summary>
    /// The price shown on the label.
    /// </summary>
    public string text
    {
        get { return priceLabel.text; }
        set { priceLabel.text = value; }
    }
}
