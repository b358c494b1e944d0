/*
 * Each frame sets this element's x to the parent's x offset from parentBaseX times direction; for
 * example, parent x 120, base 100 and direction -1 give -20.
 */
using UnityEngine;

public class MirrorParentMove : MonoBehaviour {
    public RectTransform parent;
    public float parentBaseX;
    public float direction = 1f;
	
    void LateUpdate()
    {
        Vector2 pos = GetComponent<RectTransform>().anchoredPosition;
        pos.x = (parent.anchoredPosition.x - parentBaseX) * direction;
        GetComponent<RectTransform>().anchoredPosition = pos;
    }
}
