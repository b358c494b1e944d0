// Stand-in for UnityEngine.TextAnchor (the engine enum that Text.alignment takes).
namespace UnityEngine
{
  public enum TextAnchor
  {
  }
}
