using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds before/after pairs of textures and materials; only one skin is active at a time, through
/// msActive.
/// </summary>
public class Skin : MonoBehaviour {
    private static Skin msActive;

    // Assign these in the editor by dragging and dropping in the entries.
    // They are added for each entry - so the old value is followed by the new
    // value.
    public Texture[] textureReplacementList;
    public Material[] materialReplacementList;
    // Allows the global AO to be controlled for this skin
    public float globalAO;

    private Dictionary<Texture, Texture> mTextureReplacementDict; 
    private Dictionary<Material, Material> mMaterialReplacementDict; 

    /// <summary>
    /// Initializes the dictionaries from the arrays.
    /// </summary>
    private void Init() {
        // Built once per skin, so list edits after first activation are not seen.
        if(mMaterialReplacementDict == null) {
            mMaterialReplacementDict = new Dictionary<Material, Material>();
            // Pairs are (i-1, i); an odd final entry is ignored, and a repeated source keeps the
            // last replacement.
            for(int i = 1; i < materialReplacementList.Length; i+=2) {
                mMaterialReplacementDict[materialReplacementList[i-1]] = materialReplacementList[i];
            }
        }
        if(mTextureReplacementDict == null) {
            mTextureReplacementDict = new Dictionary<Texture, Texture>();
            for(int i =  1; i < textureReplacementList.Length; i+=2) {
                mTextureReplacementDict[textureReplacementList[i-1]] = textureReplacementList[i];
            }
        }
    }

    /// <summary>
    /// Activate the skin.
    /// </summary>
    public void Activate() {
        Init();

        msActive = this;

        // Each skin sets the shared ambient occlusion value used by every shader.
        Shader.SetGlobalFloat("_GlobalAO", globalAO);
    }

    public static Skin Active {
        get {
            // Throws when no skin is active, unlike the static helpers, which fall back to the
            // input.
            if(msActive == null) {
                throw new System.NullReferenceException("No active skin reference set");
            }
            return msActive;
        }
    }

    /// <summary>
    /// Replaces the texture.
    /// </summary>
    /// <returns>The texture or its replacement if there is one.</returns>
    /// <param name="texture">Texture.</param>
    public static Texture GetTexture(Texture texture) {
        if(msActive == null || texture == null) {
            return texture;
        }

        var dict = msActive.mTextureReplacementDict;

        Texture replacement = null;

        if(dict.TryGetValue(texture, out replacement)) {
            return replacement;
        }
        else {
            return texture;
        }
    }

    public static bool ReplaceFirstMaterial(Renderer renderer) {
        if(msActive == null || renderer == null) {
            return false;
        }
        
        Material replacement = null;
        // Only the shared material is swapped, affecting every renderer sharing it; a null
        // sharedMaterial would throw as a dictionary key.
        if(msActive.mMaterialReplacementDict.TryGetValue(renderer.sharedMaterial, out replacement)) {
            renderer.sharedMaterial = replacement;
            return true;
        }
        else {
            return false;
        }
    }
}
