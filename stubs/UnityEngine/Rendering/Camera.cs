// Stand-in for UnityEngine.Camera: keeps its settings, projects points for real, Render() draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

  public class Camera : Behaviour
  {
    public float fieldOfView = 60f;
    public float nearClipPlane = 0.3f;
    public float farClipPlane = 1000f;
    public bool orthographic;
    public float orthographicSize = 5f;
    public int cullingMask = -1;
    public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
    public float depth;
    public RenderTexture targetTexture;
    public bool useOcclusionCulling = true;
    public Rect rect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField] float[] m_LayerCullDistances = new float[32];
    [SerializeField] bool m_AspectSet;
    [SerializeField] float m_Aspect;

    /// <summary>The enabled cameras of active objects, ordered by depth.</summary>
    public static Camera[] allCameras
    {
      get
      {
        var list = new List<Camera>();
        foreach (Object o in FindObjectsOfType(typeof(Camera)))
        {
          var c = (Camera)o;
          if (c.enabled) list.Add(c);
        }
        list.Sort((a, b) => a.depth.CompareTo(b.depth));
        return list.ToArray();
      }
    }

    /// <summary>A copy of the 32 per-layer cull distances (0 = the far plane).</summary>
    public float[] layerCullDistances
    {
      get { return (float[])m_LayerCullDistances.Clone(); }
      set
      {
        if (value == null || value.Length != 32) throw new ArgumentException("Array needs to contain exactly 32 floats for layerCullDistances.");
        m_LayerCullDistances = (float[])value.Clone();
      }
    }

    public float aspect
    {
      get { return m_AspectSet ? m_Aspect : (pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f); }
      // Once set, the aspect stays fixed, because this stub has no ResetAspect, which in Unity
      // returns it to following the screen's ratio.
      set { m_Aspect = value; m_AspectSet = true; }
    }

    public Rect pixelRect
    {
      get
      {
        float w = targetTexture != null ? targetTexture.width : Screen.width;
        float h = targetTexture != null ? targetTexture.height : Screen.height;
        return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
      }
    }
    public int pixelWidth { get { return (int)pixelRect.width; } }
    public int pixelHeight { get { return (int)pixelRect.height; } }

    // Camera space looks down -z, as in Unity (the transform's scale is left out).
    public Matrix4x4 worldToCameraMatrix
    {
      get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
    }

    public Matrix4x4 projectionMatrix
    {
      get
      {
        if (orthographic)
        {
          float h = orthographicSize, w = orthographicSize * aspect;
          return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
        }
        return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
      }
    }

    /// <summary>Viewport x, y in 0..1 and z = distance in front of the camera in world units.</summary>
    public Vector3 WorldToViewportPoint(Vector3 position)
    {
      Vector3 eye = worldToCameraMatrix.MultiplyPoint3x4(position);
      Vector4 clip = projectionMatrix * new Vector4(eye.x, eye.y, eye.z, 1f);
      if (clip.w == 0f) return new Vector3(0.5f, 0.5f, -eye.z);
      return new Vector3(clip.x / clip.w * 0.5f + 0.5f, clip.y / clip.w * 0.5f + 0.5f, -eye.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

    public Vector3 ViewportToScreenPoint(Vector3 position)
    {
      Rect r = pixelRect;
      return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
    }
  }
}
