// Stand-in for UnityEngine.WheelCollider and WheelHit: the wheel keeps its values and never touches the ground.
namespace UnityEngine
{
  public struct WheelHit
  {
    public Collider collider { get; set; }
    public Vector3 point { get; set; }
    public float forwardSlip { get; set; }
    public float sidewaysSlip { get; set; }
  }

  public class WheelCollider : Collider
  {
    public Vector3 center;
    public float radius = 0.5f;
    public float mass = 20f;
    public float steerAngle;
    public float brakeTorque;

    /// <summary>The turn rate of a wheel rolling at the attached body's speed along the wheel's forward axis.</summary>
    public float rpm
    {
      get
      {
        Rigidbody body = attachedRigidbody;
        if (body == null || radius <= 0f) return 0f;
        float speed = Vector3.Dot(body.velocity, transform.forward);
        return speed / (2f * Mathf.PI * radius) * 60f;
      }
    }

    /// <summary>No ground is ever hit: false, with an empty hit.</summary>
    public bool GetGroundHit(out WheelHit hit)
    {
      hit = default(WheelHit);
      return false;
    }

    /// <summary>The wheel centre under the transform, turned by the steer angle about the wheel's up axis.</summary>
    public void GetWorldPose(out Vector3 pos, out Quaternion quat)
    {
      pos = transform.TransformPoint(center);
      quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
    }

    internal override Bounds WorldBounds()
    {
      Vector3 s = transform.lossyScale;
      float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
      return new Bounds(transform.TransformPoint(center), Vector3.one * (r * 2f));
    }
  }
}
