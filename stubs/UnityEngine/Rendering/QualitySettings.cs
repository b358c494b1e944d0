// Stand-in for UnityEngine.QualitySettings: a real level counter over Unity 5's default level names.
namespace UnityEngine
{
  public sealed class QualitySettings : Object
  {
    static readonly string[] sNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
    static int sLevel = 2;

    QualitySettings() { }

    public static float lodBias = 1f;

    public static int GetQualityLevel() { return sLevel; }
    public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
    /// <summary>
    /// applyExpensiveChanges is ignored in this stub because nothing is rendered, while in Unity it
    /// decides whether expensive changes such as anti-aliasing are applied.
    /// </summary>
    public static void SetQualityLevel(int index, bool applyExpensiveChanges) { sLevel = Mathf.Clamp(index, 0, sNames.Length - 1); }

    public static void IncreaseLevel() { IncreaseLevel(false); }
    public static void IncreaseLevel(bool applyExpensiveChanges) { if (sLevel < sNames.Length - 1) sLevel++; }
    public static void DecreaseLevel() { DecreaseLevel(false); }
    public static void DecreaseLevel(bool applyExpensiveChanges) { if (sLevel > 0) sLevel--; }
  }
}
