// Stand-in for TMPro.TextMeshProUGUI: keeps its text and font size, draws nothing.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
  public class TextMeshProUGUI : MonoBehaviour
  {
    [SerializeField] string m_text = "";
    [SerializeField] float m_fontSize = 36f;

    static readonly Regex sPlaceholder = new Regex(@"\{0(?::(\d))?\}");

    public string text { get { return m_text; } set { m_text = value ?? ""; } }
    public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

    /// <summary>Sets the text with "{0}" replaced by the value ("{0:2}": two decimals; "{0}": none).</summary>
    public void SetText(string text, float arg0)
    {
      if (text == null) { m_text = ""; return; }
      m_text = sPlaceholder.Replace(text, m =>
      {
        int decimals = m.Groups[1].Success ? m.Groups[1].Value[0] - '0' : 0;
        return arg0.ToString("F" + decimals, CultureInfo.InvariantCulture);
      });
    }
  }
}
