// Stand-in for UnityEngine.UI.GraphicRaycaster: sits on a Canvas; nothing is drawn, so no pointer hits a graphic.
namespace UnityEngine.UI
{
  [RequireComponent(typeof(Canvas))]
  public class GraphicRaycaster : UnityEngine.EventSystems.BaseRaycaster
  {
    [SerializeField] private bool m_IgnoreReversedGraphics = true;

    protected GraphicRaycaster() { }

    public bool ignoreReversedGraphics { get { return m_IgnoreReversedGraphics; } set { m_IgnoreReversedGraphics = value; } }
  }
}
