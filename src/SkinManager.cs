/*
 * On Awake, finds the child named defaultSkin and activates its Skin; ActivateSkin does the same
 * for any child name.
 */
using UnityEngine;

public class SkinManager : MonoBehaviour {

	public string defaultSkin = "Default";
    // Use this for initialization
    void Awake() {
		ActivateSkin (defaultSkin);
	}
	
	public void ActivateSkin(string name)
	{
		Skin skin = transform.FindChild (name).GetComponent<Skin> ();
		skin.Activate ();
	}
}
