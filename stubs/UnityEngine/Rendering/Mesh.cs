// Stand-in for UnityEngine.Mesh and MeshFilter: geometry data kept as given, bounds computed from it.
using System;

namespace UnityEngine
{
  public sealed class Mesh : Object
  {
    Vector3[] mVertices = new Vector3[0];
    Vector3[] mNormals = new Vector3[0];
    Vector2[] mUv = new Vector2[0];
    int[] mTriangles = new int[0];
    Bounds mBounds;

    public Mesh() { }

    public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
    public Vector3[] normals { get { return (Vector3[])mNormals.Clone(); } set { mNormals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
    public Vector2[] uv { get { return (Vector2[])mUv.Clone(); } set { mUv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
    public int[] triangles { get { return (int[])mTriangles.Clone(); } set { mTriangles = value == null ? new int[0] : (int[])value.Clone(); } }
    public int vertexCount { get { return mVertices.Length; } }

    /// <summary>Local-space box; set from the vertices, or directly.</summary>
    public Bounds bounds { get { return mBounds; } set { mBounds = value; } }

    public void RecalculateBounds()
    {
      if (mVertices.Length == 0) { mBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
      var b = new Bounds(mVertices[0], Vector3.zero);
      foreach (Vector3 v in mVertices) b.Encapsulate(v);
      mBounds = b;
    }

    public void Clear()
    {
      mVertices = new Vector3[0]; mNormals = new Vector3[0]; mUv = new Vector2[0]; mTriangles = new int[0];
      mBounds = new Bounds(Vector3.zero, Vector3.zero);
    }

    internal Mesh Copy()
    {
      var m = new Mesh { mVertices = mVertices, mNormals = mNormals, mUv = mUv, mTriangles = mTriangles, mBounds = mBounds };
      m.name = name + " Instance";
      return m;
    }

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
    [NonSerialized] Mesh mOwnCopy;

    /// <summary>This filter's own copy of the shared mesh, made on first use as in Unity.</summary>
    public Mesh mesh
    {
      get
      {
        if (sharedMesh == null) sharedMesh = new Mesh();
        if (!ReferenceEquals(sharedMesh, mOwnCopy)) { mOwnCopy = sharedMesh.Copy(); sharedMesh = mOwnCopy; }
        return sharedMesh;
      }
      set { sharedMesh = value; }
    }
  }
}
