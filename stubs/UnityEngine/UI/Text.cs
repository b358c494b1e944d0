// Stand-in for UnityEngine.UI.Text: keeps its text, font and layout values (nothing is drawn).
namespace UnityEngine.UI
{
  public class Text : MaskableGraphic
  {
    [SerializeField] protected string m_Text = string.Empty;
    [SerializeField] private Font m_Font;
    [SerializeField] private int m_FontSize = 14;
    [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
    [SerializeField] private bool m_BestFit;

    protected Text() { }

    public virtual string text
    {
      get { return m_Text; }
      set { m_Text = string.IsNullOrEmpty(value) ? string.Empty : value; }
    }

    public Font font { get { return m_Font; } set { m_Font = value; } }
    public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
  }
}
