/*
 * A wheel prefab component whose icon comes from its WheelInfo, or is null when no info is set.
 */
using UnityEngine;

public class WheelMesh : MonoBehaviour, IPrefabRecipe 
{
	public WheelInfo info = null;

	public Sprite icon
	{
	    get { return (info == null) ? null : info.icon; }
	}
}
