/*
 * A purchasable item that hides its optional meshes at start. Consuming it marks the player as
 * paying and sets GameScene.MayShowInterstitial to false.
 */
using UnityEngine;

public class StoreItem : MonoBehaviour {

	public string itemId;
	public GameObject meshes;
	public bool consumable = true;
	// Use this for initialization
	void Start () {
		HideMeshes();
	}
	
	public void Consume() {
		PlayerData.Instance.PayingUser.Value = true;
		GameScene.MayShowInterstitial = false;
	}

	public void ShowMeshes() {
		if (meshes != null)
			meshes.SetActive (true);
	}

	public void HideMeshes() {
		if (meshes != null)
			meshes.SetActive (false);
	}
}
