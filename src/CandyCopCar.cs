using UnityEngine;

/// <summary>
/// Marks a traffic cop car; taking it over with the hijack power-up gives the player the magnet.
/// </summary>
public class CandyCopCar : MonoBehaviour
{
}
