// Stand-in for UnityEngine.Canvas and RenderMode (nothing is drawn: the canvas keeps its values).
namespace UnityEngine
{
  public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour
  {
    [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
    [SerializeField] Camera m_Camera;
    [SerializeField] int m_SortingOrder;
    [SerializeField] bool m_OverrideSorting;
    [SerializeField] float m_ScaleFactor = 1f;
    [SerializeField] float m_PlaneDistance = 100f;

    public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
    public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
    public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
    public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
    public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
  }
}
