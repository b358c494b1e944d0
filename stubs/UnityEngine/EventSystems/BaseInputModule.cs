// Stand-in for UnityEngine.EventSystems.BaseInputModule: the base of the input modules that EventSystem ticks.
using System;

namespace UnityEngine.EventSystems
{
  [RequireComponent(typeof(EventSystem))]
  public abstract class BaseInputModule : UIBehaviour
  {
    [NonSerialized] AxisEventData m_AxisEventData;
    [NonSerialized] EventSystem m_EventSystem;
    [NonSerialized] BaseEventData m_BaseEventData;

    protected BaseInputModule() { }

    protected EventSystem eventSystem { get { return m_EventSystem; } }

    protected override void OnEnable()
    {
      base.OnEnable();
      m_EventSystem = GetComponent<EventSystem>();
      // Unity calls UpdateModules here without a null check and relies on RequireComponent, while
      // this stub skips the call when no EventSystem is found.
      if (m_EventSystem != null) m_EventSystem.UpdateModules();
    }

    protected override void OnDisable()
    {
      if (m_EventSystem != null) m_EventSystem.UpdateModules();
      base.OnDisable();
    }

    public abstract void Process();

    protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
    {
      if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
      if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
      return y > 0 ? MoveDirection.Up : MoveDirection.Down;
    }

    protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
    {
      if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
      m_AxisEventData.Reset();
      m_AxisEventData.moveVector = new Vector2(x, y);
      m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
      return m_AxisEventData;
    }

    protected virtual BaseEventData GetBaseEventData()
    {
      if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
      m_BaseEventData.Reset();
      return m_BaseEventData;
    }

    public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
    public virtual void DeactivateModule() { }
    public virtual void ActivateModule() { }
    public virtual void UpdateModule() { }
    public virtual bool IsModuleSupported() { return true; }
  }
}
