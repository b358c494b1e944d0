/*
 * Turns a drag on the first touch into a tilt value and into UI navigation. In the editor, holding
 * the left mouse button stands in for the touch. InControl devices and arrow, space and similar
 * keys are further inputs. UpdateModule measures the drag from where the touch began, smooths it,
 * scales it into tilt and publishes it through CurButtonTilt. It then sends update-selected, move
 * and submit/cancel events to the selected object in that order, and stops once one of them is
 * used. Process is empty, so all of the work happens in UpdateModule.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using InControl;

public class ATVRemoteInputModule : PointerInputModule {

	#region Static Fields

	/// <summary>
	/// This is the smoothed drag distance, in pixels, beyond which touchMoved is set.
	/// </summary>
	public static float		ksTouchMoveThreshold = 32;
	/// <summary>
	/// This is the number of pixels of drag per unit of tilt. A drag past one unit triggers a move
	/// and shifts the start point by this amount.
	/// </summary>
	public static float		ksTiltTouchFactX = 768;
	public static float		ksTiltTouchFactY = 384;
	/// <summary>
	/// The stick must be deflected at least this far on its dominant axis before one move event is
	/// sent.
	/// </summary>
	public static float		ksStickValueThreshold = 0.9f;
	/// <summary>
	/// This is the Lerp factor for smoothing. At 0.9, each frame keeps 10% of the previous offset.
	/// </summary>
	public static float		ksSmooth = 0.9f;

	#endregion

	#region Fields

	private float	m_NextAction;
	/// <summary>
	/// It is static so that CurButtonTilt can be read without an instance. Its x component is
	/// stored negated.
	/// </summary>
	private static Vector2	curTilt = Vector2.zero;

	private bool		touchPressed = false;
	private bool		touchMoved = false;
	private Vector2		lastDeltaPos;
	private Vector2		touchStartPos;

	private InputControlType	firstDpadButton;
	/// <summary>
	/// This latches after a stick move, so holding the stick gives a single step. It is cleared
	/// once the stick returns to zero on both axes.
	/// </summary>
	private bool				stickValueProcessed = false;

	#endregion

	protected ATVRemoteInputModule () { }

	#region Properties

	public static Vector2 CurButtonTilt {
		get { return curTilt; }
	}

	#endregion

	#region PointerInputModule Overrides

	public override void UpdateModule () {
		Vector2 deltaPos = Vector2.zero;

		// Both branches clear the state on release and record the start point on the first pressed
		// frame. As a result, deltaPos is the offset from where the press began.
		if(UnityEngine.Application.isEditor) {
			if (!Input.GetMouseButton(0)) {
				touchPressed = false;
				touchMoved = false;
				lastDeltaPos = Vector2.zero;
			}
			else {
				if (!touchPressed) {
					touchStartPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					touchPressed = true;
					touchMoved = false;
				}

				deltaPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - touchStartPos;
			}
		}
		else {
			if(Input.touchCount == 0) {
				touchPressed = false;
				touchMoved = false;
				lastDeltaPos = Vector2.zero;
			}
			else {
				// Only the first touch is followed.
				Touch touch = Input.touches[0];

				if (!touchPressed) {
					touchStartPos = touch.position;
					touchPressed = true;
					touchMoved = false;
				}

				deltaPos = touch.position - touchStartPos;
			}
		}

		// Example: with a previous offset of 0 and a raw offset of 100 px, this yields 90. If the
		// raw offset stays at 100, the next frame yields 99.
		deltaPos = Vector2.Lerp(lastDeltaPos, deltaPos, ksSmooth);
		lastDeltaPos = deltaPos;

		// Squared lengths are compared to avoid a square root. The 32 px threshold becomes 1024.
		if (deltaPos.sqrMagnitude > ksTouchMoveThreshold * ksTouchMoveThreshold) {
			touchMoved = true;
		}

		// Example: an 800 px drag to the right gives x of about 1.04. That is past the ±1 that
		// SendMoveEventToSelectedObject needs for a step.
		Vector2 adaptedTilt = new Vector2(deltaPos.x / ksTiltTouchFactX, deltaPos.y / ksTiltTouchFactY);
		// Only the published tilt has x negated. The events below receive adaptedTilt unchanged.
		curTilt = new Vector2(-adaptedTilt.x, adaptedTilt.y);

		// If an update-selected handler marks the data used, no move or submit is sent this frame.
		bool usedSelect = SendUpdateEventToSelectedObject(adaptedTilt);

		if (eventSystem.sendNavigationEvents) {
			// Move the selection
			if (!usedSelect)
				usedSelect |= SendMoveEventToSelectedObject(adaptedTilt);

			if (!usedSelect) 
				SendSubmitEventToSelectedObject();
		}
	}

	/// <summary>
	/// Returning false keeps the event system from selecting this module through its own support
	/// check.
	/// </summary>
	public override bool IsModuleSupported () {
		return false;
	}

	/// <summary>
	/// This restores the current selection, or falls back to firstSelectedGameObject, so that
	/// navigation has a target.
	/// </summary>
	public override void ActivateModule () {
		base.ActivateModule();

		var toSelect = eventSystem.currentSelectedGameObject;
		if (toSelect == null)
			toSelect = eventSystem.firstSelectedGameObject;

		eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
	}

	public override void DeactivateModule () {
		base.DeactivateModule();
		ClearSelection();
	}

	public override void Process () {}

	#endregion

	#region Utility

	/// <summary>
	/// Submit fires when Action1 or Space is released, and cancel when Action2 is released. The
	/// method returns whether a handler marked the shared data used.
	/// </summary>
	private bool SendSubmitEventToSelectedObject () {
		if (eventSystem.currentSelectedGameObject == null)
			return false;

		var data = GetBaseEventData();

		if (InputManager.ActiveDevice.Action1.WasReleased || Input.GetKeyUp(KeyCode.Space)) {
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
		}
		if (InputManager.ActiveControllerDevice.Action2.WasReleased) {
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
		}

		return data.used;
	}

	/// <summary>
	/// Inputs are checked in order: left stick, then D-pad or arrow keys, then touch tilt. The
	/// first move a handler accepts ends the call with true.
	/// </summary>
	private bool SendMoveEventToSelectedObject (Vector2 tilt) {
		float time = Time.unscaledTime;

		float x = tilt.x;
		float y = tilt.y;

		Vector2 inputMoveValue = InputManager.ActiveControllerDevice.LeftStick.Value;

		if (stickValueProcessed) {
			if (Mathf.Approximately(inputMoveValue.x, 0) && Mathf.Approximately(inputMoveValue.y, 0)) {
				stickValueProcessed = false;
			}
		}
		else {
			// The larger stick axis picks the direction, so diagonal input produces a single
			// horizontal or vertical move.
			if (Mathf.Abs(inputMoveValue.x) > Mathf.Abs(inputMoveValue.y)) {
				if (inputMoveValue.x <= -ksStickValueThreshold) {
					stickValueProcessed = true;
					if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(-1, 0, 0.6f), ExecuteEvents.moveHandler))
						return true;
				}
				else if (inputMoveValue.x >= ksStickValueThreshold) {
					stickValueProcessed = true;
					if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(1, 0, 0.6f), ExecuteEvents.moveHandler))
						return true;
				}
			}
			else {
				if (inputMoveValue.y <= -ksStickValueThreshold) {
					stickValueProcessed = true;
					if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, -1, 0.6f), ExecuteEvents.moveHandler))
						return true;
				}
				else if (inputMoveValue.y >= ksStickValueThreshold) {
					stickValueProcessed = true;
					if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, 1, 0.6f), ExecuteEvents.moveHandler))
						return true;
				}
			}
		}


		if (InputManager.ActiveControllerDevice.DPadLeft.WasPressed || Input.GetKeyDown(KeyCode.LeftArrow)) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(-1, 0, 0.6f), ExecuteEvents.moveHandler))
				return true;
		}
		if (InputManager.ActiveControllerDevice.DPadRight.WasPressed || Input.GetKeyDown(KeyCode.RightArrow)) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(1, 0, 0.6f), ExecuteEvents.moveHandler))
				return true;
		}
		if (InputManager.ActiveControllerDevice.DPadDown.WasPressed || Input.GetKeyDown(KeyCode.DownArrow)) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, -1, 0.6f), ExecuteEvents.moveHandler))
				return true;
		}
		if (InputManager.ActiveControllerDevice.DPadUp.WasPressed || Input.GetKeyDown(KeyCode.UpArrow)) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, 1, 0.6f), ExecuteEvents.moveHandler))
				return true;
		}

		// A horizontal move that succeeds returns, so at most one axis moves per call. The
		// vertical check runs only if no horizontal move was accepted.
		if (x < -1.0f) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(-1, 0, 0.6f), ExecuteEvents.moveHandler)) {
				// Shifting the start point pulls the offset back under one unit. Example: with a
				// raw offset of -800, the start moves by -768 and the next raw offset is -32, so
				// another step needs further drag.
				touchStartPos.x -= ksTiltTouchFactX;
				return true;
			}
		}
		else if (x > 1.0f) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(1, 0, 0.6f), ExecuteEvents.moveHandler)) {
				touchStartPos.x += ksTiltTouchFactX;
				return true;
			}
		}

		if (y < -1.0f) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, -1, 0.6f), ExecuteEvents.moveHandler)) {
				touchStartPos.y -= ksTiltTouchFactY;
				return true;
			}
		}
		else if (y > 1.0f) {
			if (ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetAxisEventData(0, 1, 0.6f), ExecuteEvents.moveHandler)) {
				touchStartPos.y += ksTiltTouchFactY;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Sends updateSelected, then passes the tilt to any TiltableSprite on the selected object.
	/// </summary>
	private bool SendUpdateEventToSelectedObject (Vector2 tilt) {
		if (eventSystem.currentSelectedGameObject == null)
			return false;

		var data = GetBaseEventData();
		ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);

		TiltableSprite tiltableSprite = eventSystem.currentSelectedGameObject.GetComponent<TiltableSprite>();
		if (tiltableSprite != null) {
			tiltableSprite.SetTilt(tilt.x, tilt.y);
		}

		return data.used;
	}

	#endregion
}
