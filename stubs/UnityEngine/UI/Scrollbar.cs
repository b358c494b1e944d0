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
    [SerializeField] private float m_Size = 0.2f;
    [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

    protected Scrollbar() { }

    public float value
    {
      get { return m_Value; }
      set { Set(value); }
    }

    public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

    public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

    void Set(float input)
    {
      float currentValue = m_Value;
      m_Value = Mathf.Clamp01(input);
      if (currentValue == m_Value) return;
      m_OnValueChanged.Invoke(m_Value);
    }
  }
}
