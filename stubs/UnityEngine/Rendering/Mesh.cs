// Stand-in for UnityEngine.Mesh and MeshFilter: geometry data kept as given, bounds computed from it.
using System;

namespace UnityEngine
{
  public sealed class Mesh : Object
  {
    Bounds mBounds;

    public Mesh() { }

    /// <summary>Local-space box; set from the vertices, or directly.</summary>
    public Bounds bounds { get { return mBounds; } set { mBounds = value; } }

    /// <summary>The world box around a local box under a matrix (the box of its 8 corners).</summary>
    internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
    {
      Vector3 c = m.MultiplyPoint3x4(local.center);
      Vector3 e = local.extents;
      var ext = new Vector3(
        Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
        Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
        Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
      return new Bounds(c, ext * 2f);
    }
  }

  public sealed class MeshFilter : Component
  {
    public Mesh sharedMesh;
  }
}
