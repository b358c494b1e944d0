// Stand-in for UnityEngine.UI.Image: keeps its sprite, fill and type values (nothing is drawn).
namespace UnityEngine.UI
{
  public class Image : MaskableGraphic
  {
    public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
    public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

    [SerializeField] private Sprite m_Sprite;
    [SerializeField] private Sprite m_OverrideSprite;
    [SerializeField] private Type m_Type = Type.Simple;
    [SerializeField] private bool m_PreserveAspect;
    [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
    [SerializeField] private float m_FillAmount = 1f;

    protected Image() { }

    public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    public Sprite overrideSprite { get { return m_OverrideSprite == null ? sprite : m_OverrideSprite; } set { m_OverrideSprite = value; } }
    public Type type { get { return m_Type; } set { m_Type = value; } }
    public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
    public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
    public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
  }
}
