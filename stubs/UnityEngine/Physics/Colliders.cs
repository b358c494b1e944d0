// Stand-in for UnityEngine.Collider and its shapes, and PhysicMaterial: keep their values; bounds come from the transform, nothing collides.
using System;

namespace UnityEngine
{
  public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

  public class PhysicMaterial : Object
  {
    public float dynamicFriction = 0.6f;
    public float staticFriction = 0.6f;
    public float bounciness;
    public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
    public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

    public PhysicMaterial() { name = ""; }
    public PhysicMaterial(string name) { this.name = name; }

    internal PhysicMaterial Copy()
    {
      return new PhysicMaterial(name + " (Instance)")
      {
        dynamicFriction = dynamicFriction, staticFriction = staticFriction, bounciness = bounciness,
        frictionCombine = frictionCombine, bounceCombine = bounceCombine
      };
    }
  }

  public class Collider : Component
  {
    [SerializeField] bool m_Enabled = true;
    public bool isTrigger;
    public PhysicMaterial sharedMaterial;
    [NonSerialized] PhysicMaterial mOwnCopy;

    public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

    /// <summary>This collider's own copy of its material, made on first use as in Unity.</summary>
    public PhysicMaterial material
    {
      get
      {
        if (sharedMaterial == null || !ReferenceEquals(sharedMaterial, mOwnCopy))
        {
          mOwnCopy = sharedMaterial != null ? sharedMaterial.Copy() : new PhysicMaterial("Default (Instance)");
          sharedMaterial = mOwnCopy;
        }
        return sharedMaterial;
      }
      set { sharedMaterial = value; }
    }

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
    internal virtual Bounds WorldBounds() { return Mesh.TransformBounds(transform.localToWorldMatrix, LocalBounds()); }

    /// <summary>The point of the shape nearest to position (for boxes and spheres exact, otherwise on the bounds).</summary>
    public virtual Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
  }

  public class BoxCollider : Collider
  {
    public Vector3 center;
    public Vector3 size = Vector3.one;

    internal override Bounds LocalBounds() { return new Bounds(center, size); }

    public override Vector3 ClosestPoint(Vector3 position)
    {
      Vector3 local = transform.InverseTransformPoint(position);
      Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
      local = new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
      return transform.TransformPoint(local);
    }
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

    public override Vector3 ClosestPoint(Vector3 position)
    {
      Vector3 c = worldCenter, d = position - c;
      float r = worldRadius;
      return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
    }
  }

  public class CapsuleCollider : Collider
  {
    public Vector3 center;
    public float radius = 0.5f;
    public float height = 2f;
    /// <summary>The axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
    public int direction = 1;

    internal override Bounds LocalBounds()
    {
      var size = Vector3.one * (radius * 2f);
      size[direction] = Mathf.Max(height, radius * 2f);
      return new Bounds(center, size);
    }
  }

  public class MeshCollider : Collider
  {
    public Mesh sharedMesh;
    public bool convex;

    internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
  }
}
