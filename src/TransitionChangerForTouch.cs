/*
 * On TV platforms, when this object is re-enabled while it is the EventSystem's current selection,
 * fires its animator's Highlighted trigger so the button shows as highlighted.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TransitionChangerForTouch : MonoBehaviour
{
    public bool isAchBtn;

    void Start()
    {
    }

    void OnEnable()
    {
        if (!GamePlatform.IsTV)
            return;

        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            Animator btn_anim = GetComponent<Animator>();
            if (btn_anim != null)
            {
                btn_anim.SetTrigger("Highlighted");
            }
        }
    }

    void OnDisable()
    {
	}
}
