// Stand-in for UnityEngine.UI.Text: keeps its text, font and layout values (nothing is drawn).
namespace UnityEngine.UI
{
  public class Text : MaskableGraphic
  {
    [SerializeField] protected string m_Text = string.Empty;
    [SerializeField] private int m_FontSize = 14;

    protected Text() { }

    public virtual string text
    {
      get { return m_Text; }
      set { m_Text = string.IsNullOrEmpty(value) ? string.Empty : value; }
    }

    public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
  }
}
