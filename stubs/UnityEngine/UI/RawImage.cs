// Stand-in for UnityEngine.UI.RawImage: keeps its texture and uvRect (nothing is drawn).
namespace UnityEngine.UI
{
  public class RawImage : MaskableGraphic
  {
    [SerializeField] Texture m_Texture;
    [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

    protected RawImage() { }

    public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
  }
}
