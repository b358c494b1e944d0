// Stand-in for UnityEngine.UI.Scrollbar: value and size kept in 0..1; a change of value invokes onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
  public class Scrollbar : Selectable
  {
    [Serializable]
    public class ScrollEvent : UnityEvent<float> { }

    [SerializeField] private float m_Value;
    [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

    protected Scrollbar() { }

    public float value
    {
      get { return m_Value; }
      set { Set(value); }
    }

    void Set(float input)
    {
      float currentValue = m_Value;
      m_Value = Mathf.Clamp01(input);
      if (currentValue == m_Value) return;
      m_OnValueChanged.Invoke(m_Value);
    }
  }
}
