// Stand-in for UnityEngine.Collider and its shapes, and PhysicMaterial: keep their values; bounds come from the transform, nothing collides.
using System;

namespace UnityEngine
{
  /// <summary>
  /// Only two of Unity's four combine modes are defined here: Multiply and Minimum are left out,
  /// while Maximum keeps Unity's value of 3.
  /// </summary>
  public enum PhysicMaterialCombine { Average = 0, Maximum = 3 }

  public class PhysicMaterial : Object
  {
    public float staticFriction = 0.6f;
    public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;

    public PhysicMaterial() { name = ""; }
  }

  public class Collider : Component
  {
    [SerializeField] bool m_Enabled = true;
    public bool isTrigger;
    public PhysicMaterial sharedMaterial;

    public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

    /// <summary>The nearest Rigidbody on this object or its parents.</summary>
    public Rigidbody attachedRigidbody
    {
      get
      {
        for (Transform t = transform; t != null; t = t.parent)
        {
          Rigidbody body = t.GetComponent<Rigidbody>();
          if (body != null) return body;
        }
        return null;
      }
    }

    /// <summary>The world-space box around the shape under the transform.</summary>
    public Bounds bounds { get { return WorldBounds(); } }

    internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    /// <summary>
    /// The box is computed even for a disabled collider or an inactive object, whereas Unity gives
    /// an empty box in those cases.
    /// </summary>
    internal virtual Bounds WorldBounds() { return Mesh.TransformBounds(transform.localToWorldMatrix, LocalBounds()); }
  }

  public class BoxCollider : Collider
  {
    public Vector3 center;
    public Vector3 size = Vector3.one;

    internal override Bounds LocalBounds() { return new Bounds(center, size); }
  }

  public class SphereCollider : Collider
  {
    public Vector3 center;
    public float radius = 0.5f;

    internal Vector3 worldCenter { get { return transform.TransformPoint(center); } }
    internal float worldRadius
    {
      get
      {
        Vector3 s = transform.lossyScale;
        return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
      }
    }

    internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * (radius * 2f)); }

    internal override Bounds WorldBounds() { return new Bounds(worldCenter, Vector3.one * (worldRadius * 2f)); }
  }

  public class MeshCollider : Collider
  {
    public Mesh sharedMesh;
    public bool convex;

    internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
  }
}
