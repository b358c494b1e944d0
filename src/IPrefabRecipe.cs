using UnityEngine;

/// <summary>
/// A prefab the player picks from a list (a wheel set), shown by its icon.
/// </summary>
public interface IPrefabRecipe
{
    Sprite icon { get; }
}
