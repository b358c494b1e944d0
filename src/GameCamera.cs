/*
 * Registers the active game camera as a static instance and manages its culling, clipping and fog.
 * Per-layer cull distances give the Background and Road layers the far distance and every other
 * layer the default. They are rebuilt in Awake and again every Update, so inspector edits apply
 * live. Start gathers the child cameras that receive the far clip plane, and sets the CURVED
 * shader keyword when a curved-world controller or eagle-eye component is present.
 */
using System;
using Hdg;
using UnityEngine;
using VacuumShaders.CurvedWorld;

public class GameCamera : MonoBehaviour
{
    /// <summary>
    /// The last camera to wake wins. OnDestroy clears the instance only if it still points here, so
    /// destroying an older camera does not unregister a newer one.
    /// </summary>
    private static GameCamera msInstance = null;

    public float lowerCameraLimit = 10f;
    [Range(0f, 500f)]
    public float defaultCullingPlane = 250f;
    [Range(0f, 500f)]
    public float farCullingPlane = 350f;
    [Range(0f, 500f)]
    public float farClippingPlane = 350f;
    [Range(0f, 500f)]
    public float fogStartDistance = 100f;
    [Range(0f, 500f)]
    public float fogEndDistance = 250f;
    public bool screenshotQueued;
    public bool overwriteFog;
    private Transform mTransform;
    private Camera mCamera;
    private int mCullingMask;
    private int mBackgroundLayerIdx;
    private int mRoadLayerIdx;
    private Camera[] mCameras;
    private float[] mLayerCullDistances = new float[32];

    public static GameCamera Instance
    {
        get
        {
            return msInstance;
        }
    }

    public static Camera mainCamera
    {
        get
        {
            return msInstance.mCamera;
        }
    }

    public static Transform mainCameraTransform
    {
        get
        {
            return msInstance.mTransform;
        }
    }

    void Awake()
    {
        msInstance = this;

        mBackgroundLayerIdx = LayerMask.NameToLayer("Background");
        mRoadLayerIdx = LayerMask.NameToLayer("Road");
        mTransform = GetComponent<Transform>();
        mCamera = GetComponent<Camera>();
        // The mask at Awake is kept so SetEnabled can restore it after hiding everything with mask
        // 0.
        mCullingMask = mCamera.cullingMask;
        // mCameras is still null at this point, so this call sets only cull distances; the far
        // clip planes are first applied on the first Update.
        UpdateLayerCullDistances();
    }

    void Start()
    {
        mCameras = GetComponentsInChildren<Camera>();

        if (CurvedWorld_Controller.get != null ||
            gameObject.GetComponent<CurvedWorld_EagleEye>() != null)
        {
            Shader.EnableKeyword("CURVED");
        }
        else
        {
            Shader.DisableKeyword("CURVED");
        }
    }

    void OnDestroy()
    {
        if (msInstance == this)
            msInstance = null;
    }

    void Update()
    {
        int qualityLevel = QualitySettings.GetQualityLevel();
        UpdateLayerCullDistances();

        // While overwriteFog is set, fog is forced to linear with the inspector distances every
        // frame; otherwise the scene's fog is left untouched.
        if (overwriteFog)
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = fogStartDistance;
            RenderSettings.fogEndDistance = fogEndDistance;
        }
    }

    public void SetEnabled(bool enabled)
    {
        mCamera.cullingMask = (enabled) ? mCullingMask : 0;
    }

    [ButtonAttribute]
    public void UpdateLayerCullDistances()
    {
        for (int i = 0; i < mLayerCullDistances.Length; ++i)
        {
            mLayerCullDistances[i] = defaultCullingPlane;
        }
        mLayerCullDistances[mBackgroundLayerIdx] = farCullingPlane;
        mLayerCullDistances[mRoadLayerIdx] = farCullingPlane;
        mCamera.layerCullDistances = mLayerCullDistances;

        if (mCameras != null)
        {
            for (int i = 0; i < mCameras.Length; ++i)
            {
                mCameras[i].farClipPlane = farClippingPlane;
            }
        }
    }

    [ButtonAttribute]
    public void ToggleBackgroundVisibility()
    {
        // XOR flips only the Background bit, so repeated calls alternate. It edits the live mask,
        // not the one SetEnabled restores.
        mCamera.cullingMask ^= 1 << LayerMask.NameToLayer("Background");
    }

    [ButtonAttribute]
    public void ToggleOcclusionCulling()
    {
        mCamera.useOcclusionCulling = !mCamera.useOcclusionCulling;
        Debug.Log("Occlusion culling: " + mCamera.useOcclusionCulling);
    }
}
