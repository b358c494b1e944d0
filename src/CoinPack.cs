using UnityEngine;

/// <summary>
/// Marks a StoreItem as a pack of coins and says how many it gives.
/// </summary>
[RequireComponent(typeof(StoreItem))]
public class CoinPack : MonoBehaviour
{
    public int coins;
}
