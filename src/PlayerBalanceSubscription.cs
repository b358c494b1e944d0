/*
 * Shows the player's balance for statsKey in the attached Text and reformats it on every balance
 * update. The subscription ends with this object, and nothing is set up when statsKey is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Text))]
public class PlayerBalanceSubscription : MonoBehaviour {
    public string statsKey;
    public string formatString = "{0:#,0}";

    void Start()
    {
        var text = GetComponent<Text>();
        
        if((text != null) && !string.IsNullOrEmpty(statsKey)) {
            
            PlayerData.Instance.GetBalance(statsKey).Subscribe(v => {
                text.text = string.Format(formatString, v);
            }).AddTo(this);
        }
    }
}
