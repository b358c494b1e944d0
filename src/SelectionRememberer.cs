/*
 * Rewrites the navigation of the Button on this GameObject so that the chosen directions lead back
 * to the button held in lastSelected. Awake caches the Button, so OnSelect must run after it. When
 * lastSelected is null, OnSelect changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionRememberer : MonoBehaviour {

    public Button        lastSelected;
    public Button        mButton;
    public bool          rememberOnUp;
    public bool          rememberOnLeft;
    public bool          rememberOnDown;
    public bool          rememberOnRight;

    public void Awake()
    {
        mButton = GetComponent<Button>();
    }

    public void OnSelect()
    {
        if (lastSelected != null)
        {
            // Navigation is a struct, so this copy is edited and then assigned back to
            // mButton.navigation at the end. Without that assignment the edits would be lost.
            Navigation navigation = mButton.navigation;

            if (rememberOnUp)
            {
                navigation.selectOnUp = lastSelected;
            }
            if (rememberOnDown)
            {
                navigation.selectOnDown = lastSelected;
            }
            if (rememberOnLeft)
            {
                navigation.selectOnLeft = lastSelected;
            }
            if (rememberOnRight)
            {
                navigation.selectOnRight = lastSelected;
            }
            
             mButton.navigation = navigation;
        }
    
    }
}
