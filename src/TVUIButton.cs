/*
 * Animates a 3D button for TV remote focus. Each frame it checks whether its linked button is the
 * EventSystem's selected object and moves selectedState toward 1 or 0 at toggleSpeed per second.
 * Color and scale are lerped only when that state changes. While the button is selected, its tilt
 * follows the remote's current tilt; after deselection each tilt axis decays toward zero. Any
 * remaining tilt rotates the mesh, then shifts and lifts it so that the lowest of four local
 * corner points stays at the rest height.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(MeshRenderer))]
public class TVUIButton : MonoBehaviour {

	private static Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
	private static Color selectedColor = new Color(0.75f, 0.75f, 0.75f, 0.75f);

	private static float selectedSizeFact = 1.1f;
	private static float toggleSpeed = 10f;
	private static float maxTiltDegrees = 1f;
	private static float maxTiltMoveRel = -0.02f;
	private static float tiltResetSpeed = 10f;

	private float curTiltX = 0f;
	private float curTiltY = 0f;
	
	public GameObject button = null;
	
	/// <summary>
	/// Hides the inherited Component.transform. Awake fills it, and all transform access in this
	/// class goes through it.
	/// </summary>
	private Transform transform;
	private MeshRenderer meshRenderer;
	private Vector3 defaultPosition = Vector3.zero;
	private Vector3 defaultSize = Vector3.one;
	private float selectedState = 0f;
	/// <summary>
	/// Starts at -1, a value selectedState never takes, so the first Update always applies color
	/// and scale.
	/// </summary>
	private float lastSelectedState = -1f;

	void Awake()
	{
		transform = GetComponent<Transform>();
		meshRenderer = GetComponent<MeshRenderer>();

		defaultPosition = this.transform.localPosition;
		defaultSize = this.transform.localScale;
	}
    
	void Update () 
	{
		// update button state
		bool selected = (button != null && EventSystem.current.currentSelectedGameObject == button);
		
		if (selected)
		{
			this.curTiltX = ATVRemoteInputModule.CurButtonTilt.x;
			this.curTiltY = ATVRemoteInputModule.CurButtonTilt.y;
			// With toggleSpeed 10 a full transition takes 0.1 s; a 0.016 s frame adds 0.16.
			selectedState += toggleSpeed * Time.deltaTime;
			if (selectedState > 1f)
				selectedState = 1f;
		}
		else
		{
			selectedState -= toggleSpeed * Time.deltaTime;
            if (selectedState < 0f)
				selectedState = 0f;
		}

		if (selectedState != lastSelectedState)
		{
			// Reading material rather than sharedMaterial gives this renderer its own copy, so
			// other buttons keep their color.
			meshRenderer.material.color = Color.Lerp(TVUIButton.defaultColor, TVUIButton.selectedColor, selectedState);
			transform.localScale = defaultSize * Mathf.Lerp(1f, selectedSizeFact, selectedState);
			lastSelectedState = selectedState;
		}
	
		if (!selected)
		{
			if (Mathf.Abs(curTiltX) > 0f)
			{
				// Shrinks the magnitude at tiltResetSpeed per second while keeping the sign. A
				// tilt of 0.5 with a 0.02 s frame drops by 0.2 to 0.3, and it never crosses zero.
				var curAbs = Mathf.Abs(curTiltX) - Time.deltaTime * tiltResetSpeed;
				if (curAbs < 0f)
					curAbs = 0f;
				this.curTiltX = Mathf.Sign(curTiltX)*curAbs;
			}
			
			if (Mathf.Abs(curTiltY) > 0f)
			{
				var curAbs = Mathf.Abs(curTiltY) - Time.deltaTime * tiltResetSpeed;
				if (curAbs < 0f)
					curAbs = 0f;
					
				this.curTiltY = Mathf.Sign(curTiltY)*curAbs;
			}
		}
		
        
		float xAngle = 0f;
		float zAngle = 0f;

		// update button position
		// first reset button transform to original position
		transform.localPosition = defaultPosition;

		if (Mathf.Approximately(curTiltX, 0f) == false || Mathf.Approximately(curTiltY, 0f) == false)
		{
			// Sine of tilt times π/2 maps tilt 1 to the full maxTiltDegrees and 0.5 to about 0.71
			// of it.
			xAngle = Mathf.Sin(curTiltX * Mathf.PI*(0.5f)) * maxTiltDegrees;
			zAngle = Mathf.Sin(curTiltY * Mathf.PI*(0.5f)) * maxTiltDegrees;

			// Vertical remote tilt rotates about X and horizontal tilt about Z.
			transform.localRotation = Quaternion.Euler(zAngle, 0f, xAngle);

			// The four corners at ±0.5 on local X and Z are checked to find the lowest one after
			// rotation.
			float minElevation = transform.position.y;

			for (int i = -1; i <= 1; i += 2)
			{
				for (int j = -1; j <= 1; j += 2)
				{
					var p = transform.TransformPoint(new Vector3(j * 0.5f, 0f, i * 0.5f));
					if (p.y < minElevation)
						minElevation = p.y;
				}
			}

			var curPos = defaultPosition;

			// maxTiltMoveRel is negative, so with tilt 1 and scale 1 x moves by +0.02 and z by
			// -0.02.
			curPos.x = curPos.x - (curTiltX * maxTiltMoveRel * defaultSize.x);
			curPos.z = curPos.z + (curTiltY * maxTiltMoveRel * defaultSize.z);
			// Raising by the depth of the lowest corner keeps that corner from dipping below the
			// pivot height.
			curPos.y = curPos.y + (transform.position.y - minElevation);

			transform.localPosition = curPos;
		}
		else
		{
			// rotation identity is zero
			transform.localRotation = Quaternion.identity;
		}
	}
}
