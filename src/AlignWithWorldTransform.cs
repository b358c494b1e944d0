/*
 * Each LateUpdate, keeps a UI element over a world-space point. The point is worldTransform plus
 * offset, projected to the viewport by worldCamera, or by GameCamera.mainCamera when worldCamera
 * is unset. The result is then scaled by the parent rect's size.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

[RequireComponent(typeof(RectTransform))]
public class AlignWithWorldTransform : MonoBehaviour {

	#region Fields

	private RectTransform	mRectTransform;

	public Camera			worldCamera;
	public Transform		worldTransform;
	public Vector3			offset;

	#endregion

	#region Behaviour

	void Awake () {
		mRectTransform = GetComponent<RectTransform>();
	}

	void LateUpdate () {
		if(worldTransform == null)
			return;

		Camera usedCamera = worldCamera;
		if(usedCamera == null)
			usedCamera = GameCamera.mainCamera;

		Vector3 viewPos = usedCamera.WorldToViewportPoint(worldTransform.position + offset);
		Vector2 parentWH = Vector2.one;

		RectTransform parentRectTr = mRectTransform.parent as RectTransform;
		if(parentRectTr != null) {
			parentWH = parentRectTr.rect.size;
		}

		// Anchoring at the parent's lower-left corner measures anchoredPosition from there.
		// Example: viewport (0.5, 0.5) in an 800 by 600 parent gives (400, 300).
		mRectTransform.anchorMin = Vector2.zero;
		mRectTransform.anchorMax = Vector2.zero;
		mRectTransform.anchoredPosition = new Vector2(viewPos.x * parentWH.x, viewPos.y * parentWH.y);
	}

	#endregion
}
