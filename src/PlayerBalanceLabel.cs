/*
 * Shows the balance stored under key as text. The subscription keeps the latest value in
 * mNewValue, and Update writes the text only when that value changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Text))]
public class PlayerBalanceLabel : MonoBehaviour {
	private long mValue;
	private long mNewValue;
	private string mValueString;
	private Text mText;

	public string key;

	//  Public Methods  ///////////////////////////////////////////////////////

	void Start() {
		PlayerData.Instance.GetBalance(key).Subscribe(balance => {
			mNewValue = balance;
		}).AddTo(this);
	}

	void Update() {
		if(key == null) {
			return;
		}

		var newValue = mNewValue;
		// A null string forces the first write, even when the balance equals the default of 0.
		if(mValueString == null || newValue != mValue) {
			mValue = newValue;
			mValueString = newValue.ToString();

			if(mText == null) {
				mText = GetComponent<Text>();
			}
			mText.text = mValueString;
		}
	}
}
