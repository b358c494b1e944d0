/*
 * Pins a UI element to a point inset from one corner of its parent rect, and does so only on Apple
 * TV. Start sets anchorMin and anchorMax to the same point, so the element hangs from a single
 * anchor instead of stretching. isTop and isLeft choose the corner.
 */
using UnityEngine;
using UnityEngine.UI;

public class ATVBorderManager : MonoBehaviour {

	#region Fields

	public bool				isTop; // If false, defaults to bottom.
	public bool				isLeft; // If false, defaults to right.

	#endregion

	#region Behaviour

	void Start () {
		if(!GamePlatform.isAppleTV)
			return;

		// Check attached RectTransform is valid.
		RectTransform rectTransform = GetComponent<RectTransform>();

		// Without a RectTransform there are no anchors to move, so the element is left as it is.
		if(rectTransform == null)
			return;

		// Anchors to place edges.
		float horizontalAnchor;	
		// This is about 0.0556 of the parent height. For a top corner it is measured down from 1,
		// which gives a y anchor of about 0.944.
		float verticalAnchor =  0.08f / 1.44f;//16:9 only.
		// This is the horizontal inset as a fraction of parent width. For a right corner it is
		// subtracted from 1, giving 0.953125.
		horizontalAnchor = 0.046875f;

		// Move origin to appropriate corner.
		if(isLeft)
		{
			if(isTop)
			{
				rectTransform.anchorMin = new Vector2(horizontalAnchor, 1-verticalAnchor);
				rectTransform.anchorMax = new Vector2(horizontalAnchor, 1-verticalAnchor);
			}
			else
			{
				rectTransform.anchorMin = new Vector2(horizontalAnchor, verticalAnchor);
				rectTransform.anchorMax = new Vector2(horizontalAnchor, verticalAnchor);
			}
		}
		else
		{
			if(isTop)
			{
				rectTransform.anchorMin = new Vector2(1-horizontalAnchor, 1-verticalAnchor);
				rectTransform.anchorMax = new Vector2(1-horizontalAnchor, 1-verticalAnchor);
			}
			else
			{
				rectTransform.anchorMin = new Vector2(1-horizontalAnchor, verticalAnchor);
				rectTransform.anchorMax = new Vector2(1-horizontalAnchor, verticalAnchor);
			}
		}
	}
	#endregion
}
