using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game UI of the tutorial: the arrow that tells the player to change lanes, shown beside
/// Tooltip's own arrow. Its transform also hosts the coins-earned effects.
/// </summary>
public class CandyInGameUI : MonoBehaviour
{
    public static CandyInGameUI Instance;

    public Image switchLaneArrow;

    void Awake()
    {
        Instance = this;
        if (switchLaneArrow != null)
        {
            switchLaneArrow.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Only clears the static when it still points here, so a newer instance is kept.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Called every frame while the tutorial waits for the first lane change.
    /// </summary>
    public void ShowArrow()
    {
        if (switchLaneArrow == null || switchLaneArrow.gameObject.activeSelf)
        {
            return;
        }
        switchLaneArrow.gameObject.SetActive(true);
        Animator anim = switchLaneArrow.GetComponent<Animator>();
        if (anim != null)
        {
            anim.enabled = true;
            anim.SetBool("TutRunning", true);
        }
    }

    public void HideArrow()
    {
        if (switchLaneArrow == null)
        {
            return;
        }
        Animator anim = switchLaneArrow.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetBool("TutRunning", false);
        }
        switchLaneArrow.gameObject.SetActive(false);
        if (anim != null)
        {
            anim.enabled = false;
        }
    }

    public void SwitchDirection()
    {
        if (switchLaneArrow == null)
        {
            return;
        }
        Animator anim = switchLaneArrow.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetTrigger("SwitchSides");
        }
    }
}
