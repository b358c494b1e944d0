// Stand-in for Unity's GeometryUtility plane helpers (UnityEngine math types); the Camera overload lives elsewhere.
using System;

namespace UnityEngine
{
  public static partial class GeometryUtility
  {
    // Planes in Unity's order: left, right, bottom, top, near, far; normals point into the frustum.
    public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
    {
      Plane[] planes = new Plane[6];
      CalculateFrustumPlanes(worldToProjectionMatrix, planes);
      return planes;
    }

    public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
    {
      if (planes == null)
      {
        throw new ArgumentNullException("planes");
      }

      if (planes.Length != 6)
      {
        throw new ArgumentException("Planes array must be of length 6.", "planes");
      }

      Vector4 row0 = worldToProjectionMatrix.GetRow(0);
      Vector4 row1 = worldToProjectionMatrix.GetRow(1);
      Vector4 row2 = worldToProjectionMatrix.GetRow(2);
      Vector4 row3 = worldToProjectionMatrix.GetRow(3);

      planes[0] = MakePlane(row3 + row0);
      planes[1] = MakePlane(row3 - row0);
      planes[2] = MakePlane(row3 + row1);
      planes[3] = MakePlane(row3 - row1);
      planes[4] = MakePlane(row3 + row2);
      planes[5] = MakePlane(row3 - row2);
    }

    static Plane MakePlane(Vector4 abcd)
    {
      Vector3 n = new Vector3(abcd.x, abcd.y, abcd.z);
      float mag = n.magnitude;
      Plane p = new Plane();
      if (mag > 0F)
      {
        p.normal = n / mag;
        p.distance = abcd.w / mag;
      }
      else
      {
        p.normal = n;
        p.distance = abcd.w;
      }

      return p;
    }

    // False when the box is fully outside one of the planes.
    public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
    {
      Vector3 center = bounds.center;
      Vector3 extents = bounds.extents;
      for (int i = 0; i < planes.Length; i++)
      {
        Vector3 normal = planes[i].normal;
        float dist = planes[i].GetDistanceToPoint(center);
        float maxAbsDist = Math.Abs(normal.x * extents.x) + Math.Abs(normal.y * extents.y) + Math.Abs(normal.z * extents.z);
        if (dist < -maxAbsDist)
        {
          return false;
        }
      }

      return true;
    }
  }
}
