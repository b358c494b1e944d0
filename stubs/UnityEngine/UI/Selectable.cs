// Stand-in for UnityEngine.UI.Selectable: interactable (with the CanvasGroups above), navigation (explicit or automatic), selection, tint.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
    IPointerExitHandler, ISelectHandler, IDeselectHandler
  {
    /// <summary>
    /// Only ColorTint is declared in this stub, while Unity's Transition also has None, SpriteSwap
    /// and Animation.
    /// </summary>
    public enum Transition { ColorTint = 1 }

    protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }

    [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
    [SerializeField] private Transition m_Transition = Transition.ColorTint;
    [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
    [SerializeField] private bool m_Interactable = true;
    [SerializeField] private Graphic m_TargetGraphic;

    [NonSerialized] private bool isPointerInside;
    [NonSerialized] private bool isPointerDown;
    [NonSerialized] private bool hasSelection;

    protected Selectable() { }

    public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
    public Transition transition { get { return m_Transition; } set { m_Transition = value; OnSetProperty(); } }

    public bool interactable
    {
      get { return m_Interactable; }
      set
      {
        if (m_Interactable == value) return;
        m_Interactable = value;
        if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
          EventSystem.current.SetSelectedGameObject(null);
        OnSetProperty();
      }
    }

    protected override void Awake()
    {
      if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
    }

    // The CanvasGroups on this object and its parents (up to one that ignores its parents) must allow interaction.
    bool GroupsAllowInteraction()
    {
      for (Transform t = transform; t != null; t = t.parent)
      {
        bool shouldBreak = false;
        foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
        {
          if (!group.interactable) return false;
          if (group.ignoreParentGroups) shouldBreak = true;
        }
        if (shouldBreak) break;
      }
      return true;
    }

    public virtual bool IsInteractable() { return m_Interactable && GroupsAllowInteraction(); }

    protected override void OnEnable()
    {
      base.OnEnable();
      DoStateTransition(currentSelectionState, true);
    }

    protected override void OnDisable()
    {
      isPointerInside = false;
      isPointerDown = false;
      hasSelection = false;
      DoStateTransition(SelectionState.Normal, true);
      base.OnDisable();
    }

    void OnSetProperty() { if (IsActive()) DoStateTransition(currentSelectionState, true); }

    protected SelectionState currentSelectionState
    {
      get
      {
        if (!IsInteractable()) return SelectionState.Disabled;
        if (isPointerDown) return SelectionState.Pressed;
        if (hasSelection || isPointerInside) return SelectionState.Highlighted;
        return SelectionState.Normal;
      }
    }

    // Only the color tint is kept (on the target graphic's cross-fade color); sprite swaps and animations draw nothing.
    protected virtual void DoStateTransition(SelectionState state, bool instant)
    {
      if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
      Color tint;
      switch (state)
      {
        case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
        case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
        case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
        default: tint = m_Colors.normalColor; break;
      }
      m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
    }

    void EvaluateAndTransitionToSelectionState()
    {
      if (!IsActive()) return;
      DoStateTransition(currentSelectionState, false);
    }

    // Unity's automatic navigation: the best-scoring interactable selectable in the direction, from this rect's edge.
    public Selectable FindSelectable(Vector3 dir)
    {
      dir = dir.normalized;
      Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
      Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
      float maxScore = float.NegativeInfinity;
      Selectable bestPick = null;
      foreach (Selectable sel in FindObjectsOfType<Selectable>())
      {
        if (sel == this || sel == null || !sel.isActiveAndEnabled) continue;
        if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
        var selRect = sel.transform as RectTransform;
        Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
        Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
        float dot = Vector3.Dot(dir, myVector);
        if (dot <= 0f) continue;
        float score = dot / myVector.sqrMagnitude;
        if (score > maxScore)
        {
          maxScore = score;
          bestPick = sel;
        }
      }
      return bestPick;
    }

    static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
    {
      if (rect == null) return Vector3.zero;
      if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
      Rect r = rect.rect;
      dir = r.center + Vector2.Scale(r.size, dir * 0.5f);
      return dir;
    }

    public virtual Selectable FindSelectableOnLeft()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnLeft;
      if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
      return null;
    }

    public virtual Selectable FindSelectableOnRight()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnRight;
      if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
      return null;
    }

    public virtual Selectable FindSelectableOnUp()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnUp;
      if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
      return null;
    }

    public virtual Selectable FindSelectableOnDown()
    {
      if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
      if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
      return null;
    }

    void Navigate(AxisEventData eventData, Selectable sel)
    {
      if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
    }

    public virtual void OnMove(AxisEventData eventData)
    {
      switch (eventData.moveDir)
      {
        case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
        case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
        case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
        case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
      }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
        EventSystem.current.SetSelectedGameObject(gameObject, eventData);
      isPointerDown = true;
      EvaluateAndTransitionToSelectionState();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
      if (eventData.button != PointerEventData.InputButton.Left) return;
      isPointerDown = false;
      EvaluateAndTransitionToSelectionState();
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
      hasSelection = true;
      EvaluateAndTransitionToSelectionState();
    }

    public virtual void OnDeselect(BaseEventData eventData)
    {
      hasSelection = false;
      EvaluateAndTransitionToSelectionState();
    }
  }
}
