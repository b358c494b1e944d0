/*
 * Inspector settings: a render camera, reference size, texture resolution and an active flag.
 */
using UnityEngine;

public class SplashFrameExtractor : MonoBehaviour {

    public Camera renderCamera;
    public int referenceSize = 800;
    public int textureResolution = 512;


    public bool active = false;
    
}
