using UnityEngine;

/// <summary>
/// Moves its object along a velocity, such as the shards of a BreakableGlass flying off. Air
/// resistance is quadratic: the object slows by airResistance times its speed squared, so 50 m/s
/// with 0.05 is down to 14 m/s after one second, about 25 m further on.
/// </summary>
public class VelocityAnimator : MonoBehaviour
{
    private Vector3 mVelocity = Vector3.zero;
    private float mAirResistance = 0.0f;

    public void SetVelocity(Vector3 vel, float airResistance)
    {
        mVelocity = vel;
        mAirResistance = airResistance;
    }

    void OnDespawned()
    {
        mVelocity = Vector3.zero;
    }

    void Update()
    {
        float speed = mVelocity.magnitude;
        if (speed <= 0.0f)
        {
            return;
        }
        float dt = Time.deltaTime;
        // Exact step of dv/dt = -k·v², which stays stable for any frame time.
        mVelocity /= 1.0f + mAirResistance * speed * dt;
        transform.position += mVelocity * dt;
    }
}
