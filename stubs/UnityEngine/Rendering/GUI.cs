// Stand-in for UnityEngine.GUI (immediate-mode controls): draws nothing; a control returns what the host or a test sets.
namespace UnityEngine
{
  public class GUI
  {
    /// <summary>Host side: the next Button with this text returns true (once).</summary>
    public static string NextButtonClicked;

    /// <summary>Host side: the next SelectionGrid returns this value (once) instead of the selected index it was given.</summary>
    public static int? NextSelectionGridValue;

    /// <summary>Host side: the text of the last Label or Box drawn.</summary>
    public static string LastLabel { get; private set; }

    public static void Label(Rect position, string text) { LastLabel = text; }

    public static bool Button(Rect position, string text)
    {
      if (NextButtonClicked == null || NextButtonClicked != text) return false;
      NextButtonClicked = null;
      return true;
    }

    public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
    {
      if (!NextSelectionGridValue.HasValue) return selected;
      int value = NextSelectionGridValue.Value;
      NextSelectionGridValue = null;
      return value;
    }
  }
}
