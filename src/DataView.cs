using UnityEngine;

/// <summary>
/// Links a UI element to the scene object whose data it shows (a shop tile to its StoreItem).
/// </summary>
public class DataView : MonoBehaviour
{
    public GameObject dataObject;
}
