// Stand-in for UnityEngine.Rigidbody: keeps its values; forces change the velocities at once, nothing is simulated.
using System;

namespace UnityEngine
{
  public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

  public enum RigidbodyInterpolation { Interpolate = 1 }

  public enum CollisionDetectionMode { Continuous = 1 }

  [Flags]
  public enum RigidbodyConstraints
  {
    None = 0,
    FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
    FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
    FreezeAll = 126
  }

  public class Rigidbody : Component
  {
    [SerializeField] float m_Mass = 1f;
    public float drag;
    public float angularDrag = 0.05f;
    public bool isKinematic;
    public RigidbodyConstraints constraints;
    public CollisionDetectionMode collisionDetectionMode;
    public RigidbodyInterpolation interpolation;
    public float maxAngularVelocity = 7f;
    /// <summary>Local; Unity derives it from the colliders, here it stays where it is set (the origin by default).</summary>
    public Vector3 centerOfMass;

    // runtime state: a copy of this body starts at rest, as in Unity
    [NonSerialized] Vector3 mVelocity;
    [NonSerialized] Vector3 mAngularVelocity;
    [NonSerialized] bool mSleeping;

    public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }

    public Vector3 velocity { get { return mVelocity; } set { mVelocity = value; mSleeping = false; } }
    public Vector3 angularVelocity
    {
      get { return mAngularVelocity; }
      set { mAngularVelocity = Vector3.ClampMagnitude(value, maxAngularVelocity); mSleeping = false; }
    }

    /// <summary>The transform's position (read and written at once).</summary>
    public Vector3 position { get { return transform.position; } set { transform.position = value; } }
    public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

    public void MovePosition(Vector3 position) { transform.position = position; }
    public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

    public bool IsSleeping() { return mSleeping; }

    // Change of velocity for a force: Force and Acceleration act over one fixed step,
    // Impulse and VelocityChange at once; Force and Impulse are divided by the mass.
    float Factor(ForceMode mode)
    {
      switch (mode)
      {
        case ForceMode.Force: return Time.fixedDeltaTime / m_Mass;
        case ForceMode.Acceleration: return Time.fixedDeltaTime;
        case ForceMode.Impulse: return 1f / m_Mass;
        default: return 1f;
      }
    }

    public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
    public void AddForce(Vector3 force, ForceMode mode)
    {
      if (isKinematic) return;
      Vector3 dv = force * Factor(mode);
      if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) dv.x = 0f;
      if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) dv.y = 0f;
      if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) dv.z = 0f;
      velocity = mVelocity + dv;
    }

    /// <summary>The inertia is taken as the mass on every axis (Unity derives it from the colliders).</summary>
    public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
    public void AddTorque(Vector3 torque, ForceMode mode)
    {
      if (isKinematic) return;
      Vector3 dw = torque * Factor(mode);
      if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) dw.x = 0f;
      if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) dw.y = 0f;
      if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) dw.z = 0f;
      angularVelocity = mAngularVelocity + dw;
    }

    public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
    {
      AddForce(force, mode);
      AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
    }

    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force); }
    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
    {
      Vector3 center = worldCenterOfMass;
      Vector3 dir = center - explosionPosition;
      float dist = dir.magnitude;
      if (explosionRadius > 0f && dist > explosionRadius) return;
      float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
      Vector3 push = center - (explosionPosition - Vector3.up * upwardsModifier);
      if (push.sqrMagnitude < 1e-12f) push = Vector3.up;
      AddForce(push.normalized * (explosionForce * falloff), mode);
    }
  }
}
