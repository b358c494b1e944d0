/*
 * Describes a wheel model as an unlockable item. Its itemId is "wheels." plus modelName, and its
 * price is unlockPrice. It also carries an icon sprite.
 */
using UnityEngine;

public class WheelInfo : ScriptableObject, IUnlockable {

	#region Fields

	public static readonly string	ksItemIdPrefix = "wheels.";

	public string				modelName;
	public int					unlockPrice;
	public Sprite				icon;

	#endregion

	#region IUnlockable Implementation

	public string itemId {
		get { return ksItemIdPrefix + key; }
	}

	public string key {
		get { return modelName; }
	}

	public int price {
		get { return unlockPrice; }
	}

	#endregion
}
