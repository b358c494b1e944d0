// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the selection; each frame ticks every input module (UpdateModule) and processes the current one.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.EventSystems
{
  [DisallowMultipleComponent]
  public class EventSystem : UIBehaviour
  {
    // enabled event systems, oldest first; current is the most recently enabled one
    static readonly List<EventSystem> sEnabled = new List<EventSystem>();

    [NonSerialized] List<BaseInputModule> m_SystemInputModules;
    [NonSerialized] BaseInputModule m_CurrentInputModule;
    [NonSerialized] GameObject m_CurrentSelected;
    [NonSerialized] bool m_SelectionGuard;
    [NonSerialized] BaseEventData m_DummyData;

    [SerializeField] GameObject m_FirstSelected;
    [SerializeField] bool m_sendNavigationEvents = true;

    protected EventSystem() { }

    /// <summary>
    /// Here the newest live system wins, and stale entries are dropped as the getter scans. Unity
    /// returns the first entry of its enabled list, so the earliest enabled system stays current,
    /// and its setter moves the value to the front.
    /// </summary>
    public static EventSystem current
    {
      get
      {
        for (int i = sEnabled.Count - 1; i >= 0; i--)
        {
          EventSystem es = sEnabled[i];
          if (IsLive(es)) return es;
          sEnabled.RemoveAt(i);
        }
        return null;
      }
      set
      {
        if (value == null || !sEnabled.Remove(value)) return;
        sEnabled.Add(value);
      }
    }

    // false for destroyed objects and for objects left over from before EngineHost.Reset (their scene is gone)
    static bool IsLive(EventSystem es)
    {
      if (es == null || !es.isActiveAndEnabled) return false;
      SceneData scene = es.gameObject.mScene;
      return es.gameObject.mLive && scene != null && SceneRegistry.Get(scene.handle) == scene;
    }

    public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
    public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
    public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
    public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }

    List<BaseInputModule> Modules { get { return m_SystemInputModules ?? (m_SystemInputModules = new List<BaseInputModule>()); } }

    /// <summary>Collects the active input modules on this object (the modules call it when enabled or disabled).</summary>
    public void UpdateModules()
    {
      List<BaseInputModule> modules = Modules;
      modules.Clear();
      foreach (BaseInputModule m in GetComponents<BaseInputModule>())
      {
        if (m != null && m.IsActive()) modules.Add(m);
      }
    }

    BaseEventData baseEventDataCache { get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); } }

    public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
      if (m_SelectionGuard)
      {
        Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
        return;
      }
      m_SelectionGuard = true;
      try
      {
        if (selected == m_CurrentSelected) return;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
        m_CurrentSelected = selected;
        ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
      }
      finally
      {
        m_SelectionGuard = false;
      }
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      sEnabled.Remove(this);
      sEnabled.Add(this);
    }

    protected override void OnDisable()
    {
      if (m_CurrentInputModule != null)
      {
        m_CurrentInputModule.DeactivateModule();
        m_CurrentInputModule = null;
      }
      sEnabled.Remove(this);
      base.OnDisable();
    }

    void TickModules()
    {
      foreach (BaseInputModule m in Modules.ToArray())
      {
        if (m != null) m.UpdateModule();
      }
    }

    protected virtual void Update()
    {
      if (current != this) return;
      TickModules();

      bool changedModule = false;
      foreach (BaseInputModule module in Modules.ToArray())
      {
        if (module == null) continue;
        if (module.IsModuleSupported() && module.ShouldActivateModule())
        {
          if (m_CurrentInputModule != module)
          {
            ChangeEventModule(module);
            changedModule = true;
          }
          break;
        }
      }

      // no module asked to be activated: take the first supported one
      if (m_CurrentInputModule == null)
      {
        foreach (BaseInputModule module in Modules.ToArray())
        {
          if (module != null && module.IsModuleSupported())
          {
            ChangeEventModule(module);
            changedModule = true;
            break;
          }
        }
      }

      if (!changedModule && m_CurrentInputModule != null) m_CurrentInputModule.Process();
    }

    void ChangeEventModule(BaseInputModule module)
    {
      if (m_CurrentInputModule == module) return;
      if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
      if (module != null) module.ActivateModule();
      m_CurrentInputModule = module;
    }

    public override string ToString()
    {
      // Unity's version also appends the current input module's description, while this stub gives
      // only the selection.
      return "<b>Selected:</b>" + currentSelectedGameObject;
    }
  }
}
