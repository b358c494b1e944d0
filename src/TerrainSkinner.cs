/*
 * Swaps textures on every renderer under this object, including inactive ones, replacing each
 * named texture slot that holds a texture with the result of Skin.GetTexture. Reading
 * renderer.material gives each renderer its own material instance. Nothing happens when layerNames
 * is null.
 */
using UnityEngine;

public class TerrainSkinner : MonoBehaviour
{
    public string[] layerNames;

    public void SkinTerrain()
    {
        if (layerNames == null)
        {
            return;
        }

        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            Material m = renderer.material;
            for (int i = 0; i < layerNames.Length; ++i)
            {
                Texture t = m.GetTexture(layerNames[i]);
                if (t != null)
                {
                    m.SetTexture(layerNames[i], Skin.GetTexture(t));
                }
            }
        }
    }
}
