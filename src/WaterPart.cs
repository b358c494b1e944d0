using UnityEngine;

/// <summary>
/// Sits on a terrain part that has water. While the part is live (active), it keeps its
/// WaterSurface switched on and carried along with the part's tile; a surface that no part calls
/// for in a frame switches itself off.
/// </summary>
public class WaterPart : MonoBehaviour
{
    public WaterSurface surface;

    void Update()
    {
        if (surface != null)
        {
            surface.ActivateByPart(this);
        }
    }
}
