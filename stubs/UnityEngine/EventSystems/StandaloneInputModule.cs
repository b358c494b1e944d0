// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: arrows move the selection, Return/Space submit, Escape cancels; no pointer raycasts; the input mode follows the last input.
using System;

namespace UnityEngine.EventSystems
{
  public class StandaloneInputModule : PointerInputModule
  {
    [NonSerialized] Vector2 m_LastMousePosition;
    [NonSerialized] Vector2 m_MousePosition;
    [NonSerialized] InputMode m_CurrentInputMode = InputMode.Buttons;

    protected StandaloneInputModule() { }

    // As in Unity before 5.3: Buttons once a key or controller moves, submits or cancels; Mouse once a pointer or touch presses.
    public enum InputMode { Mouse = 0, Buttons = 1 }
    public InputMode inputMode { get { return m_CurrentInputMode; } }

    public override void UpdateModule()
    {
      m_LastMousePosition = m_MousePosition;
      m_MousePosition = Input.mousePosition;
    }

    public override bool IsModuleSupported()
    {
      return Input.mousePresent || Input.touchSupported;
    }

    public override bool ShouldActivateModule()
    {
      if (!base.ShouldActivateModule()) return false;
      // The axis and button names are fixed here, while Unity reads them from its horizontalAxis,
      // verticalAxis, submitButton and cancelButton settings.
      bool shouldActivate = Input.GetButtonDown("Submit");
      shouldActivate |= Input.GetButtonDown("Cancel");
      shouldActivate |= !Mathf.Approximately(Input.GetAxisRaw("Horizontal"), 0f);
      shouldActivate |= !Mathf.Approximately(Input.GetAxisRaw("Vertical"), 0f);
      shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0f;
      shouldActivate |= Input.GetMouseButtonDown(0);
      if (Input.touchCount > 0) shouldActivate = true;
      return shouldActivate;
    }

    public override void ActivateModule()
    {
      base.ActivateModule();
      m_MousePosition = Input.mousePosition;
      m_LastMousePosition = Input.mousePosition;
      GameObject toSelect = eventSystem.currentSelectedGameObject;
      if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
      eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
    }

    public override void DeactivateModule()
    {
      base.DeactivateModule();
      ClearSelection();
    }

    public override void Process()
    {
      if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel") || !Mathf.Approximately(Input.GetAxisRaw("Horizontal"), 0f)
        || !Mathf.Approximately(Input.GetAxisRaw("Vertical"), 0f))
        m_CurrentInputMode = InputMode.Buttons;
      else if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        m_CurrentInputMode = InputMode.Mouse;
      bool usedEvent = SendUpdateEventToSelectedObject();
      if (eventSystem.sendNavigationEvents)
      {
        if (!usedEvent) usedEvent |= SendMoveEventToSelectedObject();
        if (!usedEvent) SendSubmitEventToSelectedObject();
      }
    }

    protected bool SendSubmitEventToSelectedObject()
    {
      if (eventSystem.currentSelectedGameObject == null) return false;
      BaseEventData data = GetBaseEventData();
      if (Input.GetButtonDown("Submit")) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
      if (Input.GetButtonDown("Cancel")) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
      return data.used;
    }

    // A move is sent on the frame an arrow key goes down (no key repeat while held).
    protected bool SendMoveEventToSelectedObject()
    {
      // Only the four arrow keys start a move here. Unity uses GetButtonDown on the horizontal and
      // vertical axes, so any key or stick bound to them counts, and while an axis is held it
      // repeats at inputActionsPerSecond after repeatDelay.
      bool pressed = Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow)
        || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow);
      if (!pressed) return false;
      Vector2 movement = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
      if (Mathf.Approximately(movement.x, 0f) && Mathf.Approximately(movement.y, 0f)) return false;
      AxisEventData axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
      if (axisEventData.moveDir != MoveDirection.None)
        ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
      return axisEventData.used;
    }

    protected bool SendUpdateEventToSelectedObject()
    {
      if (eventSystem.currentSelectedGameObject == null) return false;
      BaseEventData data = GetBaseEventData();
      ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
      return data.used;
    }
  }
}
