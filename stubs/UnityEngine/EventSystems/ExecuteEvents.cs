// Stand-in for UnityEngine.EventSystems.ExecuteEvents: calls the handler interfaces on the components of an object, for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
  /// <summary>
  /// Unity's ExecuteEvents also has functors for pointer enter, exit, down, up, drag, drop and
  /// scroll, plus hierarchy helpers. Only these functors are here.
  /// </summary>
  public static class ExecuteEvents
  {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static T ValidateEventData<T>(BaseEventData data) where T : class
    {
      T t = data as T;
      if (t == null) throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data == null ? "null" : data.GetType().ToString(), typeof(T)));
      return t;
    }

    static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
    static readonly EventFunction<ISelectHandler> s_SelectHandler = (h, d) => h.OnSelect(d);
    static readonly EventFunction<IDeselectHandler> s_DeselectHandler = (h, d) => h.OnDeselect(d);
    static readonly EventFunction<IUpdateSelectedHandler> s_UpdateSelectedHandler = (h, d) => h.OnUpdateSelected(d);
    static readonly EventFunction<IMoveHandler> s_MoveHandler = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
    static readonly EventFunction<ISubmitHandler> s_SubmitHandler = (h, d) => h.OnSubmit(d);
    static readonly EventFunction<ICancelHandler> s_CancelHandler = (h, d) => h.OnCancel(d);

    public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }
    public static EventFunction<ISelectHandler> selectHandler { get { return s_SelectHandler; } }
    public static EventFunction<IDeselectHandler> deselectHandler { get { return s_DeselectHandler; } }
    public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return s_UpdateSelectedHandler; } }
    public static EventFunction<IMoveHandler> moveHandler { get { return s_MoveHandler; } }
    public static EventFunction<ISubmitHandler> submitHandler { get { return s_SubmitHandler; } }
    public static EventFunction<ICancelHandler> cancelHandler { get { return s_CancelHandler; } }

    // The handlers on the object: components that implement T and, if they are Behaviours, are active and enabled.
    static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
    {
      var results = new List<T>();
      if (go == null || !go.activeInHierarchy) return results;
      foreach (Component c in go.GetComponents<Component>())
      {
        if (!(c is T handler)) continue;
        if (c is Behaviour b && !b.isActiveAndEnabled) continue;
        results.Add(handler);
      }
      return results;
    }

    /// <summary>Calls functor on every handler of type T on target; true if there was at least one.</summary>
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
    {
      List<T> handlers = GetEventList<T>(target);
      foreach (T handler in handlers)
      {
        try
        {
          functor(handler, eventData);
        }
        catch (Exception e)
        {
          // Unity logs such an exception with Debug.LogException, while this stub passes it to
          // EngineHost.ReportException. Either way, it goes on to the next handler.
          EngineHost.ReportException(e);
        }
      }
      return handlers.Count > 0;
    }
  }
}
