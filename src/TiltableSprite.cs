/*
 * Animates a UI sprite's highlight and tilt in one of two modes chosen every frame by
 * GamePlatform.HasKeyInput. With key input, EventSystem selection drives a 0–1 selectedState that
 * tints, scales and rotates this Image, and tilt set through SetTilt decays to zero while the
 * sprite is unselected. Without key input, this Image is hidden once, the shared colors and speed
 * switch, and pointer presses drive the tint of the first child's Image. Transitions move at
 * toggleSpeed per second, so a full fade at 10 takes 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[RequireComponent(typeof(RectTransform))]
public class TiltableSprite : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// These three are static, so the switch to the non-key-input mode in Update changes them for
    /// every instance.
    /// </summary>
    private static Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
    private static Color selectedColor = new Color(0.75f, 0.75f, 0.75f, 0.75f);
    private static float toggleSpeed = 10;

    /// <summary>
    /// At 1.0, the selected scale equals defaultSize, so selection changes no size.
    /// </summary>
    private static readonly float selectedSizeFact = 1.0f;

    private static readonly float maxTiltDegrees = 15;
    private static readonly float tiltResetSpeed = 10;
    private float curTiltX;
    private float curTiltY;
    private float selectedState;

    private bool deactivatedTiltSprite;
    private bool pointerDown;
    private Vector3 defaultSize = Vector3.one;

    public void SetTilt(float tiltX, float tiltY)
    {
        // Tilt is kept in -1..1; Update maps it to at most maxTiltDegrees.
        curTiltX = Mathf.Clamp(tiltX, -1, 1);
        curTiltY = Mathf.Clamp(tiltY, -1, 1);
    }
	public bool IsSelected
	{
		get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
	}

    public float TiltX { get { return curTiltX; } }
    public float TiltY { get { return curTiltY; } }

    private void Update()
    {
        if (GamePlatform.HasKeyInput)
        {
            if (!IsSelected)
            {
                selectedState -= Time.deltaTime * toggleSpeed;
                if (selectedState < 0)
                {
                    selectedState = 0;
                }
                if (Mathf.Abs(curTiltX) > 0)
                {
                    // Shrinks the magnitude toward zero without crossing it; at tiltResetSpeed 10,
                    // a full tilt of 1 returns to rest in 0.1 seconds.
                    float v = Mathf.Abs(curTiltX) - Time.deltaTime * tiltResetSpeed;
                    if (v < 0)
                    {
                        v = 0;
                    }
                    curTiltX = Mathf.Sign(curTiltX) * v;
                }

                if (Mathf.Abs(curTiltY) > 0)
                {
                    float v = Mathf.Abs(curTiltY) - Time.deltaTime * tiltResetSpeed;
                    if (v < 0)
                    {
                        v = 0;
                    }
                    curTiltY = Mathf.Sign(curTiltY) * v;
                }
            }
            else
            {
                selectedState += Time.deltaTime * toggleSpeed;
                if (selectedState > 1)
                {
                    selectedState = 1;
                }
            }
            // A sine ease maps tilt to degrees: 0.5 gives sin(π/4)×15 ≈ 10.6 degrees and 1 gives
            // 15.
            float degreesX = Mathf.Sin(curTiltX * Mathf.PI / 2.0f) * maxTiltDegrees;
            float degreesY = Mathf.Sin(curTiltY * Mathf.PI / 2.0f) * maxTiltDegrees;
            GetComponent<Image>().color = Color.Lerp(defaultColor,
                                                     selectedColor,
                                                     selectedState);
            GetComponent<RectTransform>().localScale =
                defaultSize *
                Mathf.Lerp(1, TiltableSprite.selectedSizeFact, selectedState);
            // TiltY rotates about the x axis and TiltX about the y axis.
            GetComponent<RectTransform>().localRotation = Quaternion.Euler(degreesY, degreesX, 0);
        }
        else
        {
            // Runs once per instance, hiding this Image; from then on only the child's Image shows
            // the press state.
            if (!deactivatedTiltSprite)
            {
                GetComponent<Image>().enabled = false;
                deactivatedTiltSprite = true;
                defaultColor = new Color(1, 1, 1, 1);
                selectedColor = new Color(0.7f, 0.7f, 0.7f, 1);
                toggleSpeed = 15;
            }

            if (pointerDown)
            {
                selectedState += Time.deltaTime * toggleSpeed;
                if (selectedState > 1)
                {
                    selectedState = 1;
                }
            }
            else
            {
                selectedState -= Time.deltaTime * toggleSpeed;
                if (selectedState < 0)
                {
                    selectedState = 0;
                }
            }
            transform.GetChild(0).GetComponent<Image>().color = Color.Lerp(defaultColor,
                                                                           selectedColor,
                                                                           selectedState);
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        pointerDown = true;
    }
    public void OnPointerUp(PointerEventData data)
    {
        pointerDown = false;
    }

}
