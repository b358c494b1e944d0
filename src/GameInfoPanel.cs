/*
 * Shows the damage caused and the total damage, and fades the panel's canvas groups in over half a
 * second of real time each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInfoPanel : MonoBehaviour
{
    public GameObject canvasGroup;

    public Text damageCausedLabel;
    public Text damageTotalLabel;

    public static float ksBlendInDuration = 0.5f;

    private CanvasGroup[] mCanvasGroups;
    private float mStartTime;

    void Awake()
    {
        if (canvasGroup == null)
            canvasGroup = gameObject;

        mCanvasGroups = canvasGroup.GetComponentsInChildren<CanvasGroup>();
    }

    /// <summary>
    /// Values are read once per enable. During a running game the current car's damage is added to
    /// the stored total, and after game over the stored total is shown as it is.
    /// </summary>
    void UpdateValues()
    {
        long damageCaused = 0;
        long damageTotal = PlayerData.Instance.TotalCrashValue.TotalValue;
        PlayerCar playerCar = PlayerCar.active;

        if (playerCar != null)
        {
            damageCaused = (long)playerCar.damageCaused.Value;

            if (!GameSceneManager.GameOver)
                damageTotal += damageCaused;
        }

        // The #,0 format adds group separators and no decimals, so in an English culture 1234567
        // shows as $ 1,234,567.
        damageCausedLabel.text = string.Format("$ {0:#,0}", damageCaused);
        damageTotalLabel.text = string.Format("$ {0:#,0}", damageTotal);
    }

    void OnEnable()
    {
        mStartTime = Time.realtimeSinceStartup;
        for (int i = 0; i < mCanvasGroups.Length; ++i)
        {
            mCanvasGroups[i].alpha = 0f;
        }
        UpdateValues();
    }

    void Update()
    {
        // Real time keeps the fade running while paused: 0.25 s after enabling, the alpha is 0.5.
        float relDuration = ((Time.realtimeSinceStartup - mStartTime) / ksBlendInDuration);
        if (relDuration > 1f)
            relDuration = 1f;

        for (int i = 0; i < mCanvasGroups.Length; ++i)
        {
            mCanvasGroups[i].alpha = relDuration;
        }
    }
}
