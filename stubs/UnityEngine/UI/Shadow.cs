// Stand-in for UnityEngine.UI.Shadow and Outline: keep their effect color and distance (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Shadow : UIBehaviour
  {
    private const float kMaxEffectDistance = 600f;

    [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
    [SerializeField] private bool m_UseGraphicAlpha = true;

    protected Shadow() { }

    public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }

    public Vector2 effectDistance
    {
      get { return m_EffectDistance; }
      set
      {
        value.x = Mathf.Clamp(value.x, -kMaxEffectDistance, kMaxEffectDistance);
        value.y = Mathf.Clamp(value.y, -kMaxEffectDistance, kMaxEffectDistance);
        m_EffectDistance = value;
      }
    }

    public bool useGraphicAlpha { get { return m_UseGraphicAlpha; } set { m_UseGraphicAlpha = value; } }
  }

  public class Outline : Shadow
  {
    protected Outline() { }
  }
}
