/*
 * Plays a pooled coin-reward popup: ShowEffect writes the amount into either the small or the big
 * effect, restarts that effect's animation and plays its sound. Update then watches the chosen
 * animator and returns the object to the "Text" pool when the animation reaches its end.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;

public class CoinsEarnedEffect : MonoBehaviour {
    public GameObject smallEffect;
    public GameObject bigEffect;
    public Text smallText;
    public Text bigText;

    public string smallCoinsEarnedEffectID = "SmallCoinsEarnedEffect";
    public string bigCoinsEarnedEffectID = "BigCoinsEarnedEffect";

    /// <summary>
    /// Amounts at or above this use the big effect; with the default, 50 picks big and 49 picks
    /// small.
    /// </summary>
    public int bigSmallEffectThreshold = 50;

    private Transform mTransform;
    private Animator mAnim;

    public void Awake ()
    {
        mTransform = transform;
    }

    public void ShowEffect(int earnedAmount)
    {
        // Position and scale are reset because the object comes from a pool and may keep values
        // from its last use.
        var rect = GetComponent<RectTransform>();
        rect.localPosition = Vector3.zero;
        rect.localScale = Vector3.one;

        if (earnedAmount >= bigSmallEffectThreshold)
        {
            if ((bigEffect != null) && (bigText != null))
            {
                bigText.text = "" + earnedAmount;
                // Deactivating and then reactivating restarts the effect's animation even when it
                // is already active.
                bigEffect.SetActive(false);
                bigEffect.SetActive(true);
                mAnim = bigEffect.GetComponent<Animator>();
                
                if (!string.IsNullOrEmpty(bigCoinsEarnedEffectID)) {
                    AudioController.Play(bigCoinsEarnedEffectID);
                }
            }
        }
        else
        {
            if ((smallEffect != null) && (smallText != null))
            {
                smallText.text = "" + earnedAmount;
                smallEffect.SetActive(false);
                smallEffect.SetActive(true);
                mAnim = smallEffect.GetComponent<Animator>();

                if (!string.IsNullOrEmpty(smallCoinsEarnedEffectID)) {
                    AudioController.Play(smallCoinsEarnedEffectID);
                }
            }
        }
    }

    public void Update()
    {
        if (mAnim != null)
        {
            // A normalizedTime of 1 or more on layer 0 means the current state has played through
            // once.
            if (mAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            {
                Debug.Log("Trying to despawn");
                PoolManager.Pools["Text"].Despawn(mTransform);
                smallEffect.SetActive(false);
                bigEffect.SetActive(false);
            }
        }
    }
}
