// Stand-in for UnityEngine.EventSystems.BaseRaycaster: the base of GraphicRaycaster (nothing is drawn, so nothing is hit).
namespace UnityEngine.EventSystems
{
  public abstract class BaseRaycaster : UIBehaviour
  {
    protected BaseRaycaster() { }
  }
}
