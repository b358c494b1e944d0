// Stand-in for Unity's Bounds (UnityEngine math types).
using System;

namespace UnityEngine
{
  // An axis-aligned box stored as center and extents (half the size), like Unity.
  public struct Bounds : IEquatable<Bounds>, IFormattable
  {
    Vector3 mCenter;
    Vector3 mExtents;

    public Bounds(Vector3 center, Vector3 size)
    {
      mCenter = center;
      mExtents = size * 0.5F;
    }

    public Vector3 center { get { return mCenter; } set { mCenter = value; } }
    public Vector3 size { get { return mExtents * 2.0F; } set { mExtents = value * 0.5F; } }
    public Vector3 extents { get { return mExtents; } set { mExtents = value; } }
    public Vector3 min { get { return center - extents; } set { SetMinMax(value, max); } }
    public Vector3 max { get { return center + extents; } set { SetMinMax(min, value); } }

    public void SetMinMax(Vector3 min, Vector3 max)
    {
      extents = (max - min) * 0.5F;
      center = min + extents;
    }

    public bool Intersects(Bounds bounds)
    {
      return (min.x <= bounds.max.x) && (max.x >= bounds.min.x)
        && (min.y <= bounds.max.y) && (max.y >= bounds.min.y)
        && (min.z <= bounds.max.z) && (max.z >= bounds.min.z);
    }

    public bool Contains(Vector3 point)
    {
      Vector3 lo = min;
      Vector3 hi = max;
      return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }

    public Vector3 ClosestPoint(Vector3 point)
    {
      Vector3 lo = min;
      Vector3 hi = max;
      return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
    }

    public float SqrDistance(Vector3 point) { return (ClosestPoint(point) - point).sqrMagnitude; }

    // Slab test; distance is where the ray enters the box (negative if the origin is inside).
    public bool IntersectRay(Ray ray)
    {
      float distance;
      return IntersectRay(ray, out distance);
    }

    public bool IntersectRay(Ray ray, out float distance)
    {
      Vector3 lo = min;
      Vector3 hi = max;
      float tMin = float.NegativeInfinity;
      float tMax = float.PositiveInfinity;
      for (int i = 0; i < 3; i++)
      {
        float o = ray.origin[i];
        float d = ray.direction[i];
        if (Math.Abs(d) < 1e-12F)
        {
          if (o < lo[i] || o > hi[i])
          {
            distance = 0F;
            return false;
          }
        }
        else
        {
          float t1 = (lo[i] - o) / d;
          float t2 = (hi[i] - o) / d;
          if (t1 > t2)
          {
            float tmp = t1;
            t1 = t2;
            t2 = tmp;
          }

          tMin = Math.Max(tMin, t1);
          tMax = Math.Min(tMax, t2);
        }
      }

      if (tMin > tMax || tMax < 0F)
      {
        distance = 0F;
        return false;
      }

      distance = tMin;
      return true;
    }

    public override bool Equals(object other)
    {
      if (!(other is Bounds))
      {
        return false;
      }

      return Equals((Bounds)other);
    }

    /// <summary>
    /// Unity's Bounds also has == and != operators, Encapsulate and Expand, while this stub
    /// compares only through Equals.
    /// </summary>
    public bool Equals(Bounds other) { return center.Equals(other.center) && extents.Equals(other.extents); }

    public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      return string.Format("Center: {0}, Extents: {1}", mCenter.ToString(format, formatProvider), mExtents.ToString(format, formatProvider));
    }
  }
}
