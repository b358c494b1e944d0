// Stand-in for UnityEngine.UI.Toggle: isOn invokes onValueChanged when it changes; a click or submit toggles; a ToggleGroup keeps one on.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
  {
    [Serializable]
    public class ToggleEvent : UnityEvent<bool> { }

    [SerializeField] private ToggleGroup m_Group;
    [SerializeField] private bool m_IsOn;
    public ToggleEvent onValueChanged = new ToggleEvent();

    protected Toggle() { }

    public bool isOn { get { return m_IsOn; } set { Set(value); } }

    protected override void OnEnable()
    {
      base.OnEnable();
      SetToggleGroup(m_Group, false);
    }

    protected override void OnDisable()
    {
      SetToggleGroup(null, false);
      base.OnDisable();
    }

    private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
    {
      ToggleGroup oldGroup = m_Group;
      if (m_Group != null) m_Group.UnregisterToggle(this);
      if (setMemberValue) m_Group = newGroup;
      if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
      if (newGroup != null && newGroup != oldGroup && isOn && IsActive()) newGroup.NotifyToggleOn(this);
    }

    private void Set(bool value)
    {
      Set(value, true);
    }

    private void Set(bool value, bool sendCallback)
    {
      if (m_IsOn == value) return;
      m_IsOn = value;
      // Unlike Unity, which also requires the group to be active and enabled, this stub consults
      // its group whenever the toggle itself is active; no checkmark graphic is updated either.
      if (m_Group != null && IsActive())
      {
        if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
        {
          m_IsOn = true;
          m_Group.NotifyToggleOn(this);
        }
      }
      if (sendCallback) onValueChanged.Invoke(m_IsOn);
    }

    private void InternalToggle()
    {
      if (!IsActive() || !IsInteractable()) return;
      isOn = !isOn;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      InternalToggle();
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
      InternalToggle();
    }
  }
}
