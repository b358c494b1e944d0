using UnityEngine;

/// <summary>
/// Pooled floating damage numbers, spawned under a hit object and returned here when done.
/// </summary>
public class DamageIndicatorManager : ObjectPool<DamageIndicatorManager>
{
	// Font that is used for damage indicators
	public static Font fontForDamageIndicators;

	// Material that is applied to damage indicator text
	public static Material materialForDamageIndicators;

	public static DamageIndicator SpawnDamageIndicator(Transform parent, Vector3 offset)
	{
		// ask the DamageIndicatorManager to spawn a damage indicator object
		DamageIndicator damageIndicatorObj = (DamageIndicator)SingletonObject<DamageIndicatorManager>.Instance.SpawnObject();

		// parent the damage indicator to the given transform
		Transform damageIndicatorTransform = damageIndicatorObj.transform;
		// worldPositionStays is false, so the offset and scale below are in the parent's local
		// space.
		damageIndicatorTransform.SetParent(parent, false);

		// offset the damage indicator by a given amount
		damageIndicatorTransform.localPosition = offset;

		// Mirror the indicator text (there's an issue when we parent a RectTransform to a 3D object)
		damageIndicatorTransform.localScale = new Vector3(-0.25f, 0.25f, 0.25f);

		// activate the parent game object
		parent.gameObject.SetActive(true);

		// return the damage indicator object to the caller
		return damageIndicatorObj;
	}

	protected override PoolableUnityObject CreateObjectInstance()
	{
		// core game object
		GameObject damageIndicatorGameObj = new GameObject("DamageIndicator");
		DamageIndicator returnObj = damageIndicatorGameObj.AddComponent<DamageIndicator>();

		// attach an easy font text mesh to the game object
		EasyFontTextMesh damageIndicatorTextMesh = damageIndicatorGameObj.AddComponent<EasyFontTextMesh>();
		damageIndicatorTextMesh.FontSize = 48;
		damageIndicatorTextMesh.Size = 4f;
		damageIndicatorTextMesh.Textanchor = EasyFontTextMesh.TEXT_ANCHOR.LowerCenter;
		damageIndicatorTextMesh.Textalignment = EasyFontTextMesh.TEXT_ALIGNMENT.center;
		damageIndicatorTextMesh.EnableShadow = true;
		damageIndicatorTextMesh.ShadowColor = new Color(0f, 0f, 0f, 0.765625f);
		damageIndicatorTextMesh.ShadowDistance = new Vector3(0, -1f, 0);
		// Font and material are read only when an instance is created, so pooled indicators keep
		// the values active at that time.
		damageIndicatorTextMesh.FontType = GameDataManager.Active.DamageFont;
		damageIndicatorTextMesh.FontMaterial = GameDataManager.Active.DamageFontMaterial;
		damageIndicatorTextMesh.Text = string.Empty;		// intialize the text mesh to an empty string

		// return the core game object to the caller
		return returnObj;
	}

	/// <summary>
	/// Reparenting under the manager before pooling means destroying the old parent no longer
	/// destroys the pooled indicator.
	/// </summary>
	public static void Despawn(DamageIndicator damageIndicatorObj)
	{
		// With no manager instance, the indicator is neither reparented nor pooled.
		if (SingletonObject<DamageIndicatorManager>.Instance == null)
		{
			return;
		}

		// attach the pool object as child of the Pool Manager object
		damageIndicatorObj.transform.SetParent(SingletonObject<DamageIndicatorManager>.Instance.transform, false);
		
		damageIndicatorObj.gameObject.SetActive(true);

		// despawn the pool object
		SingletonObject<DamageIndicatorManager>.Instance.DespawnObject(damageIndicatorObj);
	}
}
