// Stand-in for the UnityEngine.EventSystems event data: BaseEventData, AxisEventData, PointerEventData, MoveDirection.
namespace UnityEngine.EventSystems
{
  public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

  public abstract class AbstractEventData
  {
    protected bool m_Used;

    public virtual void Reset() { m_Used = false; }
    public virtual void Use() { m_Used = true; }
    public virtual bool used { get { return m_Used; } }
  }

  public class BaseEventData : AbstractEventData
  {
    private readonly EventSystem m_EventSystem;

    public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

    public GameObject selectedObject
    {
      // With no event system, this stub gives null, while Unity reads from it directly and throws.
      get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
      set { m_EventSystem.SetSelectedGameObject(value, this); }
    }
  }

  public class AxisEventData : BaseEventData
  {
    public Vector2 moveVector { get; set; }
    public MoveDirection moveDir { get; set; }

    public AxisEventData(EventSystem eventSystem) : base(eventSystem)
    {
      moveVector = Vector2.zero;
      moveDir = MoveDirection.None;
    }
  }

  public class PointerEventData : BaseEventData
  {
    /// <summary>
    /// Only Left exists here, while Unity's InputButton also has Right and Middle.
    /// </summary>
    public enum InputButton { Left = 0 }

    public bool eligibleForClick { get; set; }
    public int pointerId { get; set; }
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public Vector2 pressPosition { get; set; }
    public float clickTime { get; set; }
    public int clickCount { get; set; }
    public InputButton button { get; set; }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem)
    {
      eligibleForClick = false;
      pointerId = -1;
      position = Vector2.zero;
      delta = Vector2.zero;
      pressPosition = Vector2.zero;
      clickTime = 0f;
      clickCount = 0;
      button = InputButton.Left;
    }
  }
}
