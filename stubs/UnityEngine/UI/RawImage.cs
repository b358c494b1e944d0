// Stand-in for UnityEngine.UI.RawImage: keeps its texture and uvRect (nothing is drawn).
namespace UnityEngine.UI
{
  public class RawImage : MaskableGraphic
  {
    protected RawImage() { }
  }
}
