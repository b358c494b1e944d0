// Stand-in for UnityEngine.UI.LayoutElement: keeps the layout sizes (no layout is computed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [RequireComponent(typeof(RectTransform))]
  public class LayoutElement : UIBehaviour
  {
    [SerializeField] private float m_MinHeight = -1f;

    protected LayoutElement() { }

    public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
  }
}
