using UnityEngine;

/// <summary>
/// Root object of the 3D main menu, registered as the anchor "MainMenuObject"; holds the objects
/// the menu screens look up.
/// </summary>
[RequireComponent(typeof(AnchoredObject))]
public class MainMenuObject : MonoBehaviour
{
    /// <summary>
    /// Parent of the store's StoreItem objects.
    /// </summary>
    public GameObject store;
}
