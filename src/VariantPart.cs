using UnityEngine;

/// <summary>
/// A terrain or tree part with two looks. Bit `group` of its tile's seed picks one (TerrainPart sets
/// bit i with probability groupFactors[i]); the same bit turns the road's bridge group `group` into a
/// bridge (Autobahn.AppendNextPart), so a part can show, say, a valley only where a bridge crosses it.
/// </summary>
public class VariantPart : MonoBehaviour
{
    public int group = 0;
    /// <summary>
    /// Shown when the bit is set.
    /// </summary>
    public GameObject variantOn;
    /// <summary>
    /// Shown when the bit is clear.
    /// </summary>
    public GameObject variantOff;

    public void UpdateVariant(int seed)
    {
        bool on = ((seed >> group) & 1) != 0;
        if (variantOn != null)
        {
            variantOn.SetActive(on);
        }
        if (variantOff != null)
        {
            variantOff.SetActive(!on);
        }
    }
}
