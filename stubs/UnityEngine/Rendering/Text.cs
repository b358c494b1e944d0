// Stand-in for UnityEngine.Font, TextMesh and GUIText: text settings kept, no glyphs drawn.
namespace UnityEngine
{
  public sealed class Font : Object
  {
    public Font() { name = ""; }

    public Material material;
  }

  public sealed class TextMesh : Component
  {
    public string text = "";
  }

  /// <summary>The legacy screen-space text element (a GUIElement in Unity).</summary>
  public sealed class GUIText : Behaviour
  {
    public string text = "";
    public Font font;
    [SerializeField] Material m_Material;

    /// <summary>The text's material: the one set, else the font's, else one made for this text.</summary>
    public Material material
    {
      get
      {
        if (m_Material == null) m_Material = font != null && font.material != null ? font.material : new Material((Shader)null) { name = "Font Material" };
        return m_Material;
      }
      set { m_Material = value; }
    }
  }
}
