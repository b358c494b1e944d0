// Stand-in for UnityEngine.Canvas and RenderMode (nothing is drawn: the canvas keeps its values).
namespace UnityEngine
{
  public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1 }

  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour
  {
    [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
    [SerializeField] Camera m_Camera;

    public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
    public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
  }
}
