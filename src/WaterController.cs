using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The water effects of a level, used by every WaterSurface and by explosions under water. The
/// enabled instance is WaterController.active.
/// </summary>
public class WaterController : MonoBehaviour
{
    public static WaterController active;

    /// <summary>
    /// Explosions shallower than this depth (in metres) throw up the heavy splash, deeper ones the
    /// light one.
    /// </summary>
    public static readonly float ksWaterExplosionThreshold = 2.0f;

    public GameObject splashEffect;
    public GameObject waterExplosionHeavy;
    public GameObject waterExplosionLight;
    public string splashAudioId;
    public string splashSmallAudioId;
    public string bubbleAudioId;
    /// <summary>
    /// Ring of ripples around a body that cuts the surface; AddRipple hands out copies.
    /// </summary>
    public ParticleEmitter ripplePrefab;
    /// <summary>
    /// One-shot ripples where a body goes under; EmmitRipple moves it there and emits.
    /// </summary>
    public ParticleEmitter rippleBurst;

    private List<ParticleEmitter> mRipples = new List<ParticleEmitter>();

    void OnEnable()
    {
        active = this;
    }

    void OnDisable()
    {
        if (active == this)
        {
            active = null;
        }
    }

    /// <summary>
    /// A ripple emitter for one collider, emitting. WaterSurface moves it along and sets emit to
    /// false when it lets go of it, which makes it free for the next caller.
    /// </summary>
    public ParticleEmitter AddRipple()
    {
        if (ripplePrefab == null)
        {
            return null;
        }
        ParticleEmitter ripple = null;
        for (int i = 0; i < mRipples.Count; ++i)
        {
            if (mRipples[i] != null && !mRipples[i].emit)
            {
                ripple = mRipples[i];
                break;
            }
        }
        if (ripple == null)
        {
            ripple = Instantiate(ripplePrefab, transform);
            mRipples.Add(ripple);
        }
        ripple.gameObject.SetActive(true);
        ripple.emit = true;
        return ripple;
    }

    public void EmmitRipple(Vector3 pos)
    {
        if (rippleBurst == null)
        {
            return;
        }
        rippleBurst.transform.position = pos;
        rippleBurst.Emit();
    }
}
