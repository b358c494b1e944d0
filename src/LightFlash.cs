using UnityEngine;

/// <summary>
/// Muzzle flash light of the tank shot: DoFlash turns the light on at its set intensity, and it fades
/// out linearly over duration seconds.
/// </summary>
[RequireComponent(typeof(Light))]
public class LightFlash : MonoBehaviour
{
    public float duration = 0.15f;

    private Light mLight;
    private float mIntensity;
    private float mTime;

    void Awake()
    {
        mLight = GetComponent<Light>();
        mIntensity = mLight.intensity;
        mLight.enabled = false;
        mTime = duration;
    }

    public void DoFlash()
    {
        mTime = 0.0f;
        mLight.intensity = mIntensity;
        mLight.enabled = true;
    }

    void Update()
    {
        if (!mLight.enabled)
        {
            return;
        }
        mTime += Time.deltaTime;
        if (mTime >= duration)
        {
            mLight.enabled = false;
            return;
        }
        mLight.intensity = mIntensity * (1.0f - mTime / duration);
    }
}
