// Stand-in for UnityEngine.LayerMask with the game's layer table (Unity's built-in layers plus the named layers the scripts use).
namespace UnityEngine
{
  public struct LayerMask
  {
    // Unity's built-in layers, then the game's own from 8 on ("Road" is 9: NFSU_Sim casts for the ground on 1 << 9).
    static readonly string[] sNames = BuildNames();

    static string[] BuildNames()
    {
      var names = new string[32];
      names[0] = "Default";
      names[1] = "TransparentFX";
      names[2] = "Ignore Raycast";
      names[4] = "Water";
      names[5] = "UI";
      names[8] = "Background";
      names[9] = "Road";
      return names;
    }

    /// <summary>The index of a named layer, -1 for a name that is not in the table.</summary>
    public static int NameToLayer(string layerName)
    {
      for (int i = 0; i < sNames.Length; i++) if (sNames[i] != null && sNames[i] == layerName) return i;
      return -1;
    }
  }
}
