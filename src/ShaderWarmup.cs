/*
 * Prewarms the assigned shader variant collection once in Awake, if one is set.
 */
using UnityEngine;

public class ShaderWarmup : MonoBehaviour {
        
    public ShaderVariantCollection shaders;
    private void Awake() {
        if(shaders != null) {
            shaders.WarmUp();
        }
    }
}
