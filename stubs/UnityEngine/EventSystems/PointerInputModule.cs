// Stand-in for UnityEngine.EventSystems.PointerInputModule: the base of the pointer modules (no pointers are raycast here).
namespace UnityEngine.EventSystems
{
  public abstract class PointerInputModule : BaseInputModule
  {
    protected PointerInputModule() { }

    protected void ClearSelection()
    {
      BaseEventData baseEventData = GetBaseEventData();
      eventSystem.SetSelectedGameObject(null, baseEventData);
    }
  }
}
