// Stand-in for UnityEngine.UI.Shadow: keeps its effect color and distance (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Shadow : UIBehaviour
  {
    private const float kMaxEffectDistance = 600f;

    [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

    protected Shadow() { }

    public Vector2 effectDistance
    {
      get { return m_EffectDistance; }
      // Clamps like Unity's setter, but marks no graphic for redraw.
      set
      {
        value.x = Mathf.Clamp(value.x, -kMaxEffectDistance, kMaxEffectDistance);
        value.y = Mathf.Clamp(value.y, -kMaxEffectDistance, kMaxEffectDistance);
        m_EffectDistance = value;
      }
    }
  }
}
