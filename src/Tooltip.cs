/*
 * Holds a single tooltip instance whose text property updates the label and activates the object
 * only for a non-empty string. Awake registers the instance and clears the text, so the tooltip
 * starts hidden, and OnDestroy clears the registration only if it still points at this object.
 * Each frame, the label is also gated on the main menu existing and the active player car having
 * an autobahn.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public static Tooltip Instance;
    private string mTooltip;
    public Text tooltiptext;

    private float mTooltipTime = 8;
    public Image switchLaneArrow;

    public string tooltip
    {
        get { return mTooltip; }
        set
        {
            mTooltip = value;
            if (tooltiptext != null)
            {
                tooltiptext.text = mTooltip;
            }

            // Update runs only while the object is active, so an empty tooltip also stops its
            // per-frame checks.
            gameObject.SetActive(mTooltip != null && mTooltip.Length > 0);
        }
    }

    void Awake()
    {
        Instance = this;
        tooltip = null;
        if (switchLaneArrow != null)
        {
            switchLaneArrow.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static void DestroyTooltip()
    {
        // After this, tooltiptext compares equal to null under Unity's destroyed-object check, so
        // the setter and Update skip it.
        if (Instance != null && Instance.tooltiptext != null)
            Destroy(Instance.tooltiptext.gameObject);
    }

    public void HideTooltiparrow()
    {
        if (null == switchLaneArrow)
            return;
        Animator anim = switchLaneArrow.gameObject.GetComponent<Animator>();
        // The bool is cleared before deactivation and the animator is then disabled, so it does
        // not keep running after being hidden.
        if (null != anim)
            anim.SetBool("TutRunning", false);
        switchLaneArrow.gameObject.SetActive(false);
        if (null != anim)
            anim.enabled = false;
    }

    public void SwitchDirection()
    {
        Animator anim = switchLaneArrow.gameObject.GetComponent<Animator>();
        if (null != anim)
        {
            anim.SetTrigger("SwitchSides");
        }
    }

    void Update()
    {
        if (tooltiptext != null)
        {
            tooltiptext.enabled = mTooltip != null && mTooltip.Length > 0 && MainMenu.Instance != null &&
                PlayerCar.active.car.Autobahn != null;
        }
    }
}
