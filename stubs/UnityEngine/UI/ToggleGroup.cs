// Stand-in for UnityEngine.UI.ToggleGroup: turning one of its toggles on turns the others off.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  /// <summary>
  /// Unlike Unity, this stub never turns a toggle on when enabled, so a group without switch-off
  /// may start all off.
  /// </summary>
  [DisallowMultipleComponent]
  public class ToggleGroup : UIBehaviour
  {
    [SerializeField] private bool m_AllowSwitchOff;
    [NonSerialized] private List<Toggle> m_Toggles;

    protected ToggleGroup() { }

    public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

    List<Toggle> Toggles { get { return m_Toggles ?? (m_Toggles = new List<Toggle>()); } }

    public void NotifyToggleOn(Toggle toggle)
    {
      if (toggle == null || !Toggles.Contains(toggle))
        throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
      foreach (Toggle t in Toggles.ToArray())
      {
        if (t == toggle) continue;
        t.isOn = false;
      }
    }

    public void UnregisterToggle(Toggle toggle) { Toggles.Remove(toggle); }

    public void RegisterToggle(Toggle toggle) { if (!Toggles.Contains(toggle)) Toggles.Add(toggle); }

    public bool AnyTogglesOn() { return Toggles.Any(t => t != null && t.isOn); }
  }
}
