/*
 * Marks a store item unlocked through a PlayerData bool under keyName, and plays unlockSound only
 * on the first unlock, not on repeats.
 */
using UnityEngine;

[RequireComponent(typeof(StoreItem))]
public class Entitlement : MonoBehaviour
{
    public string keyName;

    public MasterAudio.SoundType unlockSound;

    public bool IsPurchased
    {
        get
        {
            return PlayerData.Instance.IsItemUnlocked(keyName);
        }
    }

    private void Consume(string token)
    {
        if (!IsPurchased)
        {
            MasterAudio.PlaySound(unlockSound);
        }

        PlayerData.Instance.GetBoolProperty(keyName).Value = true;
    }
}
